using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The trailer job, the light-truck job and ditching cargo, and the rules they rest
/// on: pickup filter by trailer type, delivery only at the destination, pool reuse.</summary>
public class CargoTests
{
    const string Menu = "UI/Menu/", Dest = "UI/JobDestination/", Reward = "UI/Reward/", Quit = "UI/QuitConfirm/";

    static string Note => Text("UI/Notification/Label");
    static IWCargoCenter Depot(string cell) => IWManager.Instance.Cells[cell].cell.GetComponentInChildren<IWCargoCenter>();
    static CargoBase[] Waiting(string cell) => Depot(cell).GetComponentsInChildren<CargoBase>().Where(c => c.CargoCenter).ToArray();
    static bool Open(CargoBase c) => c.GetComponent<Collider>().enabled && ((LightCargo)c).Effect.activeSelf;

    /// <summary>The menu connected to the server, the player owning the vehicle, then the world
    /// entered at spawn as the loading sheet does it; setup runs before.</summary>
    internal static TestGame Start(int vehicle, string spawn, Action<TestGame> setup = null) => StartWorld(g =>
    {
        Local.InputMode = InputMode.eButtons;
        Local.VehicleID = vehicle;
        if (g.Profile.GetVehicle(vehicle) == null) g.Profile.Vehicles.Add(new[] { vehicle, 0, 0 });
        Data.GetVehicle(vehicle).SpawnCell = spawn;
        setup?.Invoke(g);
    });

    /// <summary>The server's offers at the depot of cell, one per spawn: (light, trailer type), or
    /// null for a free spot.</summary>
    static void Offer(TestGame g, string cell, params (int light, int trailer)?[] jobs)
    {
        GameServer.Depot d = g.Server.Depots.Find(x => x.Cell == cell);
        GameServer.Cargo c = Catalogue.Data.cargo.Find(x => x.type == d.AvailableCargo);
        g.Profile.Offers[d.Key] = jobs.Select((j, i) => j == null ? new GameServer.Job() : new GameServer.Job
        {
            Id = 900 + i, CargoId = c.id, Name = c.name, Weight = c.weight, Light = j.Value.light, Trailer = j.Value.trailer, CargoType = c.type, From = d
        }).ToList();
    }

    /// <summary>A point x, z of cell (its centre at 0, 0) in the world's present coordinates.</summary>
    internal static Vector3 At(string cell, float x, float z)
    {
        IWCell c = IWPlayer.Instance.Cell;
        string[] k = cell.Split('_');
        return c.transform.position + new Vector3((int.Parse(k[0]) - c.X) * WorldAssets.Size + x, 0, (int.Parse(k[1]) - c.Y) * WorldAssets.Size + z);
    }

    static void Hold(string button, bool on) => HostGame.Command((on ? "press" : "release") + " UI/Buttons/" + button);

    /// <summary>Drives with the buttons toward x, z of cell as a player steers, at about speed m/s,
    /// until done, then brakes to a stop, at 20 frames a second.</summary>
    internal static void DriveTo(TestGame g, string cell, float x, float z, Func<bool> done, float speed = 5f)
    {
        Runtime.FrameTime = 0.05f;
        try
        {
            g.RunUntil(() =>
            {
                Transform t = Truck.transform;
                Vector3 d = At(cell, x, z) - t.position;
                float a = Vector3.Angle(t.forward, new Vector3(d.x, 0, d.z)) * Mathf.Sign(Vector3.Cross(t.forward, d).y);
                Hold("Right", a > 2f);
                Hold("Left", a < -2f);
                Hold("Accel", Game.VIM.Velocity < speed);
                return done();
            }, 3000);
            Hold("Right", false);
            Hold("Left", false);
            Hold("Accel", false);
            Hold("Brake", true);
            g.RunUntil(() => Game.VIM.Velocity < 0.01f);
            Hold("Brake", false);
        }
        finally
        {
            Runtime.FrameTime = 1f / 60f;
        }
    }

    static void Spawn(TestGame g, string cell, int spawn, Func<bool> done) => DriveTo(g, cell, -20 + 20 * spawn, -30, done);

    /// <summary>Drives up to the cargo at spawn of cell, taps the trailer button and takes the
    /// destination named (the first row when null).</summary>
    internal static CargoBase TakeJob(TestGame g, string cell, int spawn, string destination = null)
    {
        Spawn(g, cell, spawn, () => Shown(Menu + "Trailer"));
        CargoBase cb = CargoBase.current;
        Tap(Menu + "Trailer");
        g.RunUntil(() => Shown(Dest + "Take"));
        if (destination != null) Row(destination).SendMessage("OnClick");
        Tap(Dest + "Take");
        g.RunUntil(() => Note == "Job received!\n'" + cb.Job.Name + "'");
        return cb;
    }

    static GameObject Row(string name) =>
        Runtime.FindByPath(Dest + "Scroll/Grid").transform.Cast<Transform>().First(r => r.Find("Name").GetComponent<UILabel>().text == name).gameObject;

    static string[] RowTexts(GameObject row) => new[] { "Logo", "Name", "Distance", "Reward" }.Select(n =>
        n == "Logo" ? row.transform.Find(n).GetComponent<UISprite>().spriteName : row.transform.Find(n).GetComponent<UILabel>().text).ToArray();

    [Fact]
    public void TrailerJob_PickUp_Destination_Deliver_Reward_BonusAd()
    {
        using var g = Start(3, "6_7 IWWest");
        // Two trailers with their load and its paint; the third spawn is kept free for parking.
        CargoBase[] waiting = Waiting("6_7");
        Assert.Equal(new[] { -20f, 0f }, waiting.Select(c => c.transform.localPosition.x));
        foreach (Trailer t in waiting.Cast<Trailer>())
        {
            CargoProperties cp = Data.GetCargo(t.Job.CargoID);
            Assert.Equal(cp.ID, t.GetComponentsInChildren<Tag>().Single().IntValue);
            Assert.Same(cp.TrailerMaterial, t.Renderer.sharedMaterials[1]);
            Assert.Equal(t.Type, (TrailerType)t.Job.TrailerType);
        }

        Trailer trailer = (Trailer)waiting[0];
        Spawn(g, "6_7", 0, () => Shown(Menu + "Trailer"));
        Assert.Same(trailer, CargoBase.current);
        Assert.True(Shown(Menu + "Trailer/Pickup") && !Shown(Menu + "Trailer/Deliver"));
        Tap(Menu + "Trailer");
        g.RunUntil(() => Shown(Dest + "Take"));
        Assert.False(Shown(Menu + "Trailer"));
        Assert.Equal("'Timber' to:", Text(Dest + "Description"));
        Assert.Equal("12000kg", Text(Dest + "Weight"));
        Assert.Equal(new[] { "alfred_farms_logo", "Alfred Farms", "24km", "$820" }, RowTexts(Row("Alfred Farms")));
        Assert.Equal(new[] { "easy_materials_logo", "Easy Materials", "30km", "$970" }, RowTexts(Row("Easy Materials")));
        g.Frames(2);
        Assert.True(Row("Alfred Farms").GetComponent<UIToggle>().value);
        Row("Easy Materials").SendMessage("OnClick");
        Assert.False(Row("Alfred Farms").GetComponent<UIToggle>().value);
        Assert.Equal(Color.green, Row("Easy Materials").GetComponent<UISprite>().color);
        Tap(Dest + "Take");
        g.RunUntil(() => Note == "Job received!\n'Timber'");

        // Attached: the load's weight (cargo coefficient 0.5) on the trailer, its wheels driven,
        // its springs set for the load; the route runs five cells to Easy Materials.
        Assert.Same(trailer, Game.VIM.Cargo);
        Assert.Null(trailer.CargoCenter);
        Assert.Equal(12000f, trailer.GetComponent<Rigidbody>().mass);
        Assert.Equal(9000f + 12000f, Game.VIM.Drivetrain.totalMass);
        Assert.Equal(6, Game.VIM.allWheels.Length);
        Assert.Equal(12000f * 9.8f / 2 / 0.2f * 1.15f, trailer.GetComponent<Axles>().rearAxle.wheels[0].suspensionRate, 1);
        Assert.Equal("30km", Text(Menu + "RouteDistance"));
        Assert.Equal("11_7", g.Profile.Current.To.Cell);

        DriveTo(g, "6_7", 0, -2, () => Truck.transform.position.z > At("6_7", 0, -6).z);
        DriveTo(g, "11_7", 0, -2, () => IWPlayer.Instance.Cell.GetKey() == "11_7", 15f);
        IWCargoCenter cc = Depot("11_7");
        Assert.True(cc.IsParkingEnabled());
        Assert.Equal(cc.Spawns[2].position, cc.ParkingEffect.transform.position);
        DriveTo(g, "11_7", 20, -30, () => Shown(Menu + "Trailer"));
        Assert.True(Shown(Menu + "Trailer/Deliver") && !Shown(Menu + "Trailer/Pickup"));
        Assert.Same(cc, trailer.CargoCenter);

        int km = Game.VIM.TravelDistance / 1000, fuel = Mathf.RoundToInt(Game.VIM.GetFuelConsumed());
        Tap(Menu + "Trailer");
        g.RunUntil(() => Shown(Reward + "OK"));
        Assert.Equal(new[] { "$970", km + " km", fuel.ToString(), "$0", "jobs: 0 + 1", "$970", "Watch ad for $500!" },
            new[] { "Reward", "Distance", "Fuel", "Bonus", "Challenge", "Total", "BonusAd/Label" }.Select(n => Text(Reward + n)));
        // The trailer stays at the depot, empty of the job; driving waits for OK.
        Assert.Null(Game.VIM.Cargo);
        Assert.Same(cc.transform, trailer.transform.parent);
        Assert.Null(trailer.Job);
        Assert.Equal(6000f, trailer.GetComponent<Rigidbody>().mass);
        Assert.False(Shown(Menu + "Trailer") || Shown(Menu + "RouteDistance") || cc.IsParkingEnabled());
        Assert.False(Game.VIM.enabled);
        Assert.Equal(5000 + 970, g.Profile.Funds);

        Tap(Reward + "BonusAd");
        g.RunUntil(() => Text(Reward + "BonusAd/Label") == "Bonus $500 added!");
        Assert.Equal("$1470", Text(Reward + "Total"));
        Assert.Equal(5000 + 970 + 500, g.Profile.Funds);
        Tap(Reward + "OK");
        Assert.Equal("6470", Text(Menu + "Funds"));
        Assert.True(Game.VIM.enabled);
        g.RunUntil(() => !Shown(Reward + "OK"));
        Assert.Equal(1, g.Profile.Jobs);
    }

    [Fact]
    public void LightTruck_HitchesTheLightTrailer_RestoredAfterRestart_LeavesItAtTheDestination()
    {
        using var g = Start(1, "11_7 IWEast", t =>
        {
            Offer(t, "11_7", (1, 4), (1, 0), null);
            Offer(t, "6_7", (1, 0), (1, 8), null);
        });
        LightTruck lt = (LightTruck)Game.VIM;
        LightCargo plain = (LightCargo)Waiting("11_7")[1];
        Assert.True(Open(plain));
        LightCargo lc = (LightCargo)TakeJob(g, "11_7", 0);

        // Hitched: the truck lines up with the trailer, tow point on its anchor, the joint locked to
        // the truck; half the load's weight on each, the trailer's wheels driven. The other pickup
        // closes while the job runs.
        LTTrailer tr = lc.Trailer;
        Assert.False(lc.gameObject.activeSelf);
        Assert.True(tr.gameObject.activeInHierarchy);
        Assert.Equal(tr.transform.eulerAngles.y, Truck.transform.eulerAngles.y, 1);
        Assert.True((tr.Anchor.position - lt.TrailerTowPoint.position).magnitude < 0.01f);
        Assert.Same(Truck.GetComponent<Rigidbody>(), tr.Joint.connectedBody);
        Assert.Equal(ConfigurableJointMotion.Locked, tr.Joint.zMotion);
        Assert.Equal(2800f + 4500f, Truck.GetComponent<Rigidbody>().mass);
        Assert.Equal(700f + 4500f, tr.TrailerRigidBody.mass);
        Assert.Equal(2800f + 9000f, lt.Drivetrain.totalMass);
        Assert.Equal(6, lt.allWheels.Length);
        Assert.False(Open(plain));
        Assert.Equal("30km", Text(Menu + "RouteDistance"));

        // Quit and start the game again: the trailer, its job and the route come back.
        Tap(Menu + "Exit");
        Tap(Quit + "Yes");
        g.RunUntil(() => Runtime.ActiveScene == "menu");
        g.Restart();
        g.WaitNote("Connected to server!");
        g.EnterWorld();
        lt = (LightTruck)Game.VIM;
        lc = (LightCargo)lt.Cargo;
        tr = lc.Trailer;
        Assert.Equal(new object[] { "Fuel", "6_7", "Epic Logistics", 6 }, new object[] { lc.Job.Name, lc.Job.Destination, lc.Job.DestinationCompany, lt.allWheels.Length });
        Assert.Same(Truck.GetComponent<Rigidbody>(), tr.Joint.connectedBody);
        Assert.Equal(7300f, Truck.GetComponent<Rigidbody>().mass);
        Assert.Equal("30km", Text(Menu + "RouteDistance"));
        g.Frames(1);
        Assert.True((tr.Anchor.position - lt.TrailerTowPoint.position).magnitude < 0.01f);

        // The truck parks in the destination's spot (its pickups closed meanwhile); delivering
        // leaves the trailer and its load at the depot where the trailer stands and reopens the
        // pickups for the truck's trailer type.
        DriveTo(g, "6_7", 40, 2, () => IWPlayer.Instance.Cell.GetKey() == "6_7", 15f);
        CargoBase[] pickups = Waiting("6_7");
        Assert.DoesNotContain(pickups, Open);
        DriveTo(g, "6_7", 20, -30, () => Shown(Menu + "Trailer"));
        Assert.True(Shown(Menu + "Trailer/Deliver"));
        Vector3 at = Depot("6_7").transform.InverseTransformPoint(tr.transform.position);
        Tap(Menu + "Trailer");
        g.RunUntil(() => Shown(Reward + "OK"));
        Assert.Null(lt.Cargo);
        Assert.True(lc.gameObject.activeInHierarchy && !Open(lc) && lc.CargoRenderer.gameObject.activeInHierarchy);
        Assert.Same(Depot("6_7").transform, lc.transform.parent);
        Assert.Same(lc.transform, tr.transform.parent);
        Assert.True((at - lc.transform.localPosition).magnitude < 0.01f);
        Assert.Null(tr.Joint.connectedBody);
        Assert.Equal(2800f, Truck.GetComponent<Rigidbody>().mass);
        Assert.Equal(4, lt.allWheels.Length);
        Assert.Equal(new[] { true, false }, pickups.Select(Open));
        Tap(Reward + "OK");
    }

    [Fact]
    public void LightTruck_DrivenFromTheDirectWorldStart_StaysThePlayersVehicleInTheMenu()
    {
        using var g = new TestGame();
        Scenes.TestVehicle = 1;
        try { g.Restart("IW_World"); } finally { Scenes.TestVehicle = 3; }
        g.RunUntil(() => Truck != null);
        g.Frames(90);
        Assert.IsType<LightTruck>(Game.VIM);
        Tap(Menu + "Exit");
        Tap(Quit + "Yes");
        g.RunUntil(() => Runtime.ActiveScene == "menu");
        g.WaitNote("Connected to server!");
        Assert.Equal("Pickup", Text(Garage + "LCD/Name"));
    }

    [Fact]
    public void DitchCargo_FromTheQuitDialog()
    {
        // A saved game: the light truck in its destination's cell with a load and no trailer; the
        // depot there has light cargo waiting.
        using var g = Start(1, "6_7 IWEast", t =>
        {
            Offer(t, "6_7", (1, 0), (1, 4), null);
            Data.GetVehicle(1).State = new Dictionary<string, object>
            {
                ["pos"] = new[] { 0f, 0.5f, 2f }, ["rot"] = new[] { 0f, 270f, 0f },
                ["cargo"] = new Dictionary<string, object> { ["job"] = new object[] { 7L, 2L, "Fuel", 18000L, 1L, 0L, 1L }, ["dest"] = new[] { "6_7" } },
            };
        });
        LightTruck lt = (LightTruck)Game.VIM;
        CargoBase load = lt.Cargo;
        IWCargoCenter cc = Depot("6_7");
        CargoBase[] waiting = Waiting("6_7");
        Assert.True(lt.VisualCargo.activeSelf);
        Assert.Same(Data.GetCargo(2).TrailerMaterial, lt.GetComponent<LightCargo>().CargoRenderer.sharedMaterial);
        Assert.Equal(2800f + 9000f, Truck.GetComponent<Rigidbody>().mass);
        Assert.True(cc.IsParkingEnabled());
        Assert.DoesNotContain(waiting, Open);

        Tap(Menu + "Exit");
        Tap(Quit + "Ditch");
        Assert.False(Shown(Quit + "No"));
        Assert.Equal(1f, Time.timeScale);
        // The load is gone to its pool, the job and route with it; parking closes, pickups reopen.
        Assert.Null(lt.Cargo);
        Assert.False(load.gameObject.activeSelf || lt.VisualCargo.activeSelf);
        Assert.Same(lt.GetComponent<LightCargo>().DefaultMaterial, lt.GetComponent<LightCargo>().CargoRenderer.sharedMaterial);
        Assert.Equal(2800f, Truck.GetComponent<Rigidbody>().mass);
        Assert.False(Shown(Menu + "RouteDistance") || cc.IsParkingEnabled());
        Assert.All(waiting, c => Assert.True(Open(c)));
        Tap(Menu + "Exit");
        Assert.False(Shown(Quit + "Ditch"));
        Tap(Quit + "No");
        Assert.Same(load.gameObject, Game.CreateCacheObject("t|-1", null, Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void LightTruck_DrivesWithItsOwnMassAfterDitching_AndWithTheLoadOfTheNextJob()
    {
        using var g = Start(1, "6_7 IWEast", t =>
        {
            Offer(t, "6_7", (1, 0), null, null);
            Data.GetVehicle(1).State = new Dictionary<string, object> { ["cargo"] = new Dictionary<string, object> { ["job"] = new object[] { 7L, 2L, "Fuel", 18000L, 1L, 0L, 1L }, ["dest"] = new[] { "6_7" } } };
        });
        Tap(Menu + "Exit");
        Tap(Quit + "Ditch");
        Assert.Equal(2800f, Game.VIM.Drivetrain.totalMass);
        CargoBase cb = TakeJob(g, "6_7", 0);
        Assert.Equal(2800f + cb.Job.Weight * 0.5f, Game.VIM.Drivetrain.totalMass);
    }

    [Fact]
    public void PickupFilter_LightTruckTakesLightCargoOfItsTrailerType_NoHeavyTrailer()
    {
        using var g = Start(1, "11_7 IWEast", t =>
        {
            Offer(t, "11_7", (0, 1), (1, 8), (1, 4));
            // A cargo the game has no properties for still comes with its trailer.
            t.Profile.Offers[t.Server.Depots.Find(x => x.Cell == "11_7").Key][2].CargoId = 999;
        });
        CargoBase[] waiting = Waiting("11_7");
        Assert.IsType<Trailer>(waiting[0]);
        Assert.Equal(new[] { false, true }, waiting.Skip(1).Select(Open));
        Spawn(g, "11_7", 0, () => Shown(Menu + "Trailer"));
        Tap(Menu + "Trailer");
        g.Frames(30);
        Assert.Equal("You need heavy truck to attach trailers!", Note);
        Assert.False(Shown(Dest + "Take"));
        Assert.Null(Game.VIM.Cargo);
    }

    [Fact]
    public void DeliveryOnlyAtTheDestination()
    {
        using var g = Start(3, "6_7 IWWest");
        CargoBase trailer = TakeJob(g, "6_7", 0, "Easy Materials");
        IWCargoCenter cc = Depot("6_7");
        Assert.False(cc.IsParkingEnabled());
        // Parked in a spot of the pickup depot, as if it had opened: the button offers delivery,
        // but the depot is not the destination and nothing is delivered.
        cc.EnableParking();
        DriveTo(g, "6_7", 20, -8, () => Truck.transform.position.x > At("6_7", 14, 0).x);
        DriveTo(g, "6_7", 20, -30, () => Shown(Menu + "Trailer"));
        Assert.Same(cc, trailer.CargoCenter);
        Tap(Menu + "Trailer");
        g.Frames(120);
        Assert.False(Shown(Reward + "OK"));
        Assert.Same(trailer, Game.VIM.Cargo);
        Assert.NotNull(g.Profile.Current);
        Assert.Equal(0, g.Profile.Jobs);
    }

    [Fact]
    public void PoolReuse_OverlappingAndDitchedTrailersComeBackFromTheirPools()
    {
        // A saved game with the truck standing on the depot's first spawn: that trailer goes back
        // to its pool at once and its spot stays empty.
        using var g = Start(3, "6_7 IWWest", t => Data.GetVehicle(3).State = new Dictionary<string, object>
        {
            ["pos"] = new[] { -20f, 0.5f, -30f }, ["rot"] = new[] { 0f, 90f, 0f }
        });
        Assert.Equal(new[] { 0f }, Waiting("6_7").Select(c => c.transform.localPosition.x));
        Trailer overlapped = Runtime.SceneObjects(true).Select(o => o.GetComponent<Trailer>()).Single(t => t && !t.gameObject.activeSelf);
        Assert.Null(overlapped.transform.parent);

        Trailer ditched = (Trailer)TakeJob(g, "6_7", 1);
        GameObject load = ditched.GetComponentInChildren<Tag>().gameObject;
        Job job = ditched.Job;
        Tap(Menu + "Exit");
        Tap(Quit + "Ditch");
        Assert.False(ditched.gameObject.activeSelf || load.activeSelf);
        Assert.Null(ditched.Job);
        Assert.Equal(6000f, ditched.GetComponent<Rigidbody>().mass);
        Assert.Same(ditched.DefaultMaterial, ditched.Renderer.sharedMaterials[1]);

        // The next trailers of those types (and the same load) are the pooled ones.
        GameObject again = Game.SpawnTrailer(job, Vector3.zero, Vector3.zero, ditched.PrefabIdx);
        Assert.Same(ditched.gameObject, again);
        Assert.Same(load, again.GetComponentInChildren<Tag>().gameObject);
        Job same = new Job(new object[] { 8L, 1L, "Timber", 12000L, 0L, (long)overlapped.Type, 0L });
        Assert.Same(overlapped.gameObject, Game.SpawnTrailer(same, Vector3.zero, Vector3.zero, 0));
    }
}
