/*
 * Build reads catalogue.json from the application's base directory into Data and turns it into
 * prefabs. The GameData prefab gets one VehicleProperties child per vehicle, holding its engine,
 * wheel and paint children, plus one child per trailer and per cargo. Each vehicle and trailer
 * also gets its own prefab with a body, axles and wheels. Items is the shared step for item lists:
 * it filters a vehicle's items by kind, sets the fields every kind shares, then hands each
 * component and its index to a per-kind setup. Build must run before anything reads Data or
 * GameDataPrefab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Cat = GameServer.Catalogue;

/// <summary>Builds the game's assets from catalogue.json (the file the server stand-in reads too):
/// the GameData prefab with the vehicles and their items, trailers and cargo, one vehicle prefab per
/// vehicle (placeholder art), and the store stand-in's products.</summary>
public static partial class Catalogue
{
    /// <summary>The catalogue file's content and the GameData prefab, rebuilt by Build.</summary>
    public static Cat Data;
    public static GameObject GameDataPrefab;

    /// <summary>
    /// Colours are cycled by index modulo five: the sixth paint (k = 5) is white again, and cargo
    /// id 7 gets Palette[2], blue.
    /// </summary>
    static readonly Color[] Palette = { Color.white, Color.red, Color.blue, Color.green, Color.yellow };

    public static void Build()
    {
        Data = Cat.Load(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
        GameDataPrefab = Runtime.CreatePrefab("GameData");
        GameDataPrefab.AddComponent<GameDataProperties>();
        foreach (GameServer.Vehicle v in Data.vehicles)
        {
            // Items are matched to their vehicle by id, so an item whose vehicle id matches no
            // vehicle is never built.
            List<GameServer.Item> items = Data.items.Where(i => i.vehicle == v.id).ToList();
            VehicleProperties vp = Scenes.Add<VehicleProperties>(GameDataPrefab, v.name);
            vp.ID = v.id;
            vp.Name = v.name;
            vp.IAPId = v.iap;
            // k counts only this vehicle's engines; the setup reads e.Name, which Items has
            // already set, and int.Parse of the name's digits throws when the name has none.
            vp.Engines = Items<EngineProperties>(vp.gameObject, items, "engine", (e, it, k) =>
            {
                // Placeholder engine k: the name's horsepower as a torque curve, one more gear per step.
                int hp = int.Parse(new string(e.Name.Where(char.IsDigit).ToArray()));
                // Four points at 1000 to 2500 rpm in steps of 500: for 400 hp the torques are
                // 1120, 1600, 1440 and 1120.
                e.TorqueCurve = new[] { 0.7f, 1f, 0.9f, 0.7f }.Select((f, i) => new TorqueCurveData { torque = (int)(f * hp * 4), rpm = 1000 + 500 * i }).ToArray();
                // Reverse and neutral come first, then forward ratios 6/(1 + 0.45g). A light
                // truck's first engine gets five of them, about 6, 4.14, 3.16, 2.55 and 2.14;
                // heavy trucks start from eight, and each later engine adds one more.
                e.Gears = new[] { -5f, 0f }.Concat(Enumerable.Range(0, (v.light ? 5 : 8) + k).Select(g => 6f / (1 + 0.45f * g))).ToArray();
                e.FinalDrive = 3.2f + 0.2f * k;
                // Worked in decimal so the step is exact before the single conversion to float: k
                // = 2 gives 0.3.
                e.ShiftTime = (float)(0.6m - 0.15m * k);
                // For a light truck's first engine this gives consumption 12 and tank 80; k = 1
                // gives 16 and 130.
                e.FuelConsumption = (v.light ? 12 : 30) + 4 * k;
                e.Tank = (v.light ? 80 : 400) + 50 * k;
            });
            vp.Wheels = Items<WheelProperties>(vp.gameObject, items, "wheel", (w, it, k) =>
            {
                w.FrontMesh = new Mesh { name = w.Name + " front" };
                w.RearMesh = new Mesh { name = w.Name + " rear" };
                // Only wheels after the first of their kind get a gray rim material.
                if (k > 0) w.SecondMaterial = Mat(w.Name + " rim", Color.gray);
            });
            vp.Paints = Items<PaintProperties>(vp.gameObject, items, "paint", (p, it, k) => p.Mat = Mat(p.Name, Palette[k % Palette.Length]));
            vp.Prefab = BuildVehicle(v, items);
        }
        foreach (GameServer.Trailer t in Data.trailers)
        {
            TrailerProperties tp = Scenes.Add<TrailerProperties>(GameDataPrefab, t.name);
            tp.ID = t.id;
            tp.Prefab = new[] { BuildTrailer(t) };
        }
        foreach (GameServer.Cargo c in Data.cargo)
        {
            CargoProperties cp = Scenes.Add<CargoProperties>(GameDataPrefab, c.name);
            cp.ID = c.id;
            cp.Prefab = Runtime.CreatePrefab(c.name);
            cp.Prefab.AddComponent<Tag>();
            cp.Prefab.AddComponent<Rigidbody>().mass = c.weight;
            cp.Prefab.AddComponent<MeshRenderer>().sharedMaterials = new[] { Mat(c.name, Palette[c.id % Palette.Length]) };
            // The trailer material is the cargo's own material, read back from its renderer; slot
            // 1 is the second material of a trailer body, which BuildTrailer makes with two.
            cp.TrailerMaterial = cp.Prefab.GetComponent<Renderer>().sharedMaterial;
            cp.TrailerMaterialSlot = 1;
        }
        foreach (GameServer.Product p in Data.iap) StandInStore.SetProduct(p.id, p.title, p.price, p.description);
        AddCargoParts();
    }

    /// <summary>The items of one kind as T children of parent, with the catalogue's id, name, price,
    /// unlock value and store product; setup gets each with its entry and index.</summary>
    static T[] Items<T>(GameObject parent, List<GameServer.Item> items, string kind, Action<T, GameServer.Item, int> setup) where T : Component
    {
        return items.Where(i => i.kind == kind).Select((it, k) =>
        {
            T c = Scenes.Add<T>(parent, it.name);
            // T is only known as a Component, so the shared fields are set by name at run time; a
            // T lacking one of them fails there rather than at compile time.
            dynamic d = c;
            d.ID = it.id;
            d.Name = it.name;
            d.IAPId = it.iap;
            d.Price = it.price;
            d.UnlockValue = it.unlock;
            setup(c, it, k);
            return c;
        }).ToArray();
    }

    static Material Mat(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };

    static MeshRenderer Model(GameObject parent, string name, int materials = 1)
    {
        MeshRenderer r = Scenes.Add<MeshRenderer>(parent, name);
        r.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { name = name };
        r.sharedMaterials = Enumerable.Range(0, materials).Select(i => Mat(name, Color.gray)).ToArray();
        return r;
    }

    static Wheel[] Wheels(GameObject parent, params string[] names) =>
        names.Select(n => new Wheel { model = Model(parent, n).gameObject }).ToArray();

    static GameObject BuildVehicle(GameServer.Vehicle v, List<GameServer.Item> items)
    {
        GameObject go = Runtime.CreatePrefab(v.name);
        VehicleInputManager vim = v.light ? go.AddComponent<LightTruck>() : go.AddComponent<VehicleInputManager>();
        go.AddComponent<Rigidbody>().mass = v.light ? 2800 : 9000;
        Drivetrain dt = go.AddComponent<Drivetrain>();
        dt.fuelTanks = new[] { go.AddComponent<FuelTank>() };
        Axles axles = go.AddComponent<Axles>();
        axles.frontAxle.wheels = Wheels(go, "WheelFL", "WheelFR");
        axles.rearAxle.wheels = Wheels(go, "WheelRL", "WheelRR");
        // The body's first material is the paint; its child renderer casts the shadow.
        MeshRenderer body = Model(go, "Body");
        vim.ShadowCasters = new Renderer[] { Model(body.gameObject, "Shadow") };
        vim.AccessoryRoot = Scenes.Node("Accessories", go);
        // The returned array is dropped: the accessories still exist as children of AccessoryRoot
        // because Items builds them eagerly with ToArray.
        Items<AccessoryProperties>(vim.AccessoryRoot, items, "accessory", (a, it, k) =>
        {
            a.Type = (AccessoryType)it.type;
            if (a.Type == AccessoryType.Exhaust) Scenes.Add<ParticleSystem>(a.gameObject, "Smoke");
        });
        vim.ExteriorObjects = new[] { Scenes.Node("Exterior", go) };
        vim.InteriorObjects = new[] { Scenes.Node("Interior", go) };
        vim.Headlamps = new GameObject[0];
        vim.DrivingCameras = new Transform[0];
        vim.Exhausts = new ParticleSystem[0];
        AddDrivingParts(go, v.light);
        return go;
    }

    static GameObject BuildTrailer(GameServer.Trailer t)
    {
        GameObject go = Runtime.CreatePrefab(t.name);
        Trailer tr = go.AddComponent<Trailer>();
        tr.Type = (TrailerType)t.type;
        go.AddComponent<Rigidbody>().mass = 6000;
        go.AddComponent<ConfigurableJoint>();
        go.AddComponent<Axles>().rearAxle.wheels = Wheels(go, "WheelRL", "WheelRR");
        tr.Anchor = Scenes.Node("Anchor", go).transform;
        tr.Renderer = Model(go, "Body", 2);
        return go;
    }

    static partial void AddDrivingParts(GameObject vehiclePrefab, bool lightTruck);
    static partial void AddCargoParts();
}
