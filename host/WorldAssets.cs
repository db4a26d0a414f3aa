using UnityEngine;

/// <summary>The world's assets with placeholder art: the map cell prefabs (IWManager.CellPrefabs:
/// 0 road west-east, 1 depot, 2 fuel station, 3 crossing, 4 ferry landing), the asset prefabs
/// (IWManager.AssetPrefabs: 0 cargo centre, 1 fuel station, 2 toll gate, 3 ferry map change), and
/// the driving parts of the vehicle prefabs. A cell is Size square around its centre; its ground
/// is a box on layer 12 with the top at y 0; roads enter and leave it at each side's edge,
/// right-hand traffic.</summary>
public static class WorldAssets
{
    public const float Size = 100f;
    public static GameObject[] Cells, Assets;

    public static void Build()
    {
        const IWDirection WE = IWDirection.IWWest | IWDirection.IWEast;
        IWCargoCell depot = Cell<IWCargoCell>("Depot", WE, WE);
        depot.TurnRightEntry = IWDirection.IWWest;
        depot.TurnRightExit = IWDirection.IWEast;
        depot.EnterTurnLeft = Arrow(depot, "EnterTurnLeft");
        depot.EnterTurnRight = Arrow(depot, "EnterTurnRight");
        depot.ExitTurnLeft = Arrow(depot, "ExitTurnLeft");
        depot.ExitTurnRight = Arrow(depot, "ExitTurnRight");
        IWFuelStationCell fuel = Cell<IWFuelStationCell>("FuelStation", WE, WE);
        fuel.RightTurnEntry = IWDirection.IWWest;
        fuel.EnterLeftArrow = Arrow(fuel, "EnterLeftArrow");
        fuel.EnterRightArrow = Arrow(fuel, "EnterRightArrow");
        fuel.ExitLeftArrow = Arrow(fuel, "ExitLeftArrow");
        fuel.ExitRightArrow = Arrow(fuel, "ExitRightArrow");
        IWIntersection cross = Cell<IWIntersection>("Crossing", WE | IWDirection.IWNorth | IWDirection.IWSouth, WE | IWDirection.IWNorth | IWDirection.IWSouth);
        foreach (string n in new[] { "N2S", "S2N", "E2W", "W2E", "N2E", "N2W", "S2W", "S2E", "E2N", "E2S", "W2N", "W2S" })
            typeof(IWIntersection).GetField(n).SetValue(cross, Arrow(cross, n));
        // The ferry lands at the west edge (the spawn is its west entry); the road leaves east.
        IWCell ferry = Cell<IWCell>("Ferry", IWDirection.IWEast, WE);
        Cells = new[] { Cell<IWCell>("Road", WE, WE).gameObject, depot.gameObject, fuel.gameObject, cross.gameObject, ferry.gameObject };

        IWCargoCenter cc = Asset<IWCargoCenter>("CargoCenter", IWDestinationType.IWDestination3);
        cc.Spawns = new Transform[3];
        for (int i = 0; i < 3; i++)
            cc.Spawns[i] = Point(cc.gameObject, "Spawn" + i, new Vector3(-20 + 20 * i, 0.5f, -10), 0).transform;
        cc.ParkingEffect = Scenes.Node("Parking", cc.gameObject, false);
        cc.ParkingEffect.AddComponent<ParkingHelper>();
        Box(cc.ParkingEffect, new Vector3(6, 4, 16), true);
        IWFuelStation fs = Asset<IWFuelStation>("FuelStation", IWDestinationType.IWDestination4);
        Box(fs.gameObject, new Vector3(20, 4, 10), true);
        IWTollGate toll = Asset<IWTollGate>("TollGate");
        Box(toll.gameObject, new Vector3(6, 4, 10), true);
        toll.Gate = Scenes.Node("Gate", toll.gameObject).transform;
        Scenes.Tween<TweenRotation>(toll.Gate.gameObject, t => t.to = new Vector3(0, 0, 80));
        toll.GateCollider = Box(toll.Gate.gameObject, new Vector3(1, 2, 10), false);
        IWChangeMap map = Asset<IWChangeMap>("ChangeMap");
        Box(map.gameObject, new Vector3(20, 4, 10), true);
        map.Particle = Scenes.Node("Particle", map.gameObject);
        map.Particle.AddComponent<ParticleSystem>();
        Assets = new[] { cc.gameObject, fs.gameObject, toll.gameObject, map.gameObject };
    }

    static T Cell<T>(string name, IWDirection exits, IWDirection roads) where T : IWCell
    {
        T c = Runtime.CreatePrefab(name).AddComponent<T>();
        c.Exits = exits;
        GameObject ground = Scenes.Node("Ground", c.gameObject);
        ground.layer = 12;
        Box(ground, new Vector3(Size, 1, Size), false).center = new Vector3(0, -0.5f, 0);
        var outs = new System.Collections.Generic.List<TrafficWaypoint>();
        for (int s = 1; s <= 8; s <<= 1)
        {
            IWDirection side = (IWDirection)s;
            if ((roads & side) == 0) continue;
            Vector3 n = side == IWDirection.IWNorth ? Vector3.forward : side == IWDirection.IWSouth ? Vector3.back : side == IWDirection.IWWest ? Vector3.left : Vector3.right;
            TrafficWaypoint entry = Lane(c, side + "Entry", n, -n), exit = Lane(c, side + "Exit", n, n);
            entry.Opposite = exit;
            exit.Opposite = entry;
            outs.Add(exit);
            string f = side.ToString().Substring(2);
            typeof(IWCell).GetField("Traffic" + f + "Entries").SetValue(c, new[] { entry });
            typeof(IWCell).GetField("Traffic" + f + "Exits").SetValue(c, new[] { exit });
            if ((exits & side) != 0) typeof(IWCell).GetField(f + "Arrow").SetValue(c, Arrow(c, f + "Arrow"));
        }
        // Traffic entering by a road leaves by any other.
        foreach (TrafficWaypoint x in outs) x.Opposite.Destinations = outs.FindAll(o => o != x).ToArray();
        return c;
    }

    // A waypoint at the side's edge (n points out of the cell) heading h, in the lane right of h.
    static TrafficWaypoint Lane(IWCell c, string name, Vector3 n, Vector3 h)
    {
        GameObject go = Point(c.gameObject, name, n * (Size / 2 - 5) + new Vector3(h.z, 0, -h.x) * 2f + Vector3.up * 0.5f, 0);
        go.transform.rotation = Quaternion.LookRotation(h);
        Box(go, new Vector3(4, 4, 1), true);
        return go.AddComponent<TrafficWaypoint>();
    }

    static GameObject Arrow(IWCell c, string name) => Scenes.Node(name, c.gameObject, false);

    static T Asset<T>(string name, IWDestinationType? destination = null) where T : IWAsset
    {
        T a = Runtime.CreatePrefab(name).AddComponent<T>();
        if (destination == null) return a;
        IWDestination d = a.gameObject.AddComponent<IWDestination>();
        d.Type = destination.Value;
        d.Asset = a;
        return a;
    }

    static GameObject Point(GameObject parent, string name, Vector3 local, float rotY)
    {
        GameObject go = Scenes.Node(name, parent);
        go.transform.localPosition = local;
        go.transform.localRotation = Quaternion.Euler(0, rotY, 0);
        return go;
    }

    static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
    {
        BoxCollider b = go.AddComponent<BoxCollider>();
        b.size = size;
        b.isTrigger = trigger;
        return b;
    }

    /// <summary>What a vehicle needs on the road: a body box, the "IWTrigger" box that map-change and
    /// effect zones react to, low and high beam lamps, the cab's rain and wipers, and the driving
    /// camera anchors as VehicleInputManager.SetCamera reads their tags (LocalPlayer.DriveCam 2, the
    /// default, is the follow camera).</summary>
    public static void AddDrivingParts(GameObject go, bool lightTruck)
    {
        VehicleInputManager vim = go.GetComponent<VehicleInputManager>();
        float length = lightTruck ? 5 : 8;
        Box(go, new Vector3(2.5f, 3, length), false).center = new Vector3(0, 1.5f, 0);
        GameObject trigger = Scenes.Node("IWTrigger", go);
        trigger.tag = "IWTrigger";
        Box(trigger, new Vector3(2, 2, length - 1), true).center = new Vector3(0, 1, 0);
        vim.Headlamps = new[] { Lamp(go, "LowBeam"), Lamp(go, "HighBeam") };
        Rain rain = Scenes.Add<Rain>(go, "Rain");
        rain.OutsideRain = Scenes.Node("Outside", rain.gameObject, false);
        rain.InsideRain = Scenes.Node("Inside", rain.gameObject, false);
        string[] tags = { "FirstPersonCamera", "FirstPersonObjects", "FollowCamera", "TopCamera" };
        Vector3[] at = { new Vector3(-0.5f, 2.2f, length / 2 - 1.5f), new Vector3(0, 2.6f, length / 2 - 2), new Vector3(0, 4, -length - 6), new Vector3(0, 30, -10) };
        vim.DrivingCameras = new Transform[tags.Length];
        for (int i = 0; i < tags.Length; i++)
        {
            GameObject c = Point(go, tags[i], at[i], 0);
            c.tag = tags[i];
            if (i == 3) c.transform.localRotation = Quaternion.Euler(70, 0, 0);
            vim.DrivingCameras[i] = c.transform;
        }
        Scenes.DrivingParts(go, vim);
    }

    static GameObject Lamp(GameObject go, string name)
    {
        GameObject l = Scenes.Node(name, go, false);
        l.AddComponent<Light>();
        return l;
    }
}

public static partial class Catalogue
{
    static partial void AddDrivingParts(GameObject vehiclePrefab, bool lightTruck) => WorldAssets.AddDrivingParts(vehiclePrefab, lightTruck);
}
