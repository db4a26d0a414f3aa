using System.Linq;
using UnityEngine;

/// <summary>The traffic scene "IW_Traffic" (a TrafficSystem with its pool of cars) and the weather
/// additions to the world: the climate's night and snow material maps and the map assets that go
/// with them (IWManager.AssetPrefabs 4 street light, 5 Christmas tree, 6 effect zone), placeholder
/// art. The night map lights the street lamps' glass, the snow map whitens the verges.</summary>
public static partial class Scenes
{
    public static Material Lamp, Verge;

    static partial void RegisterTraffic()
    {
        Lamp = Mat("Lamp", Color.gray);
        Verge = Mat("Verge", Color.green);
        IWStreetLight sl = Runtime.CreatePrefab("StreetLight").AddComponent<IWStreetLight>();
        Add<MeshRenderer>(sl.gameObject, "Pole").sharedMaterials = new[] { Verge };
        Add<Light>(sl.gameObject, "Lamp").gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { Lamp };
        IWXmasTree tree = Runtime.CreatePrefab("XmasTree").AddComponent<IWXmasTree>();
        tree.LightsRenderer = tree.gameObject.AddComponent<MeshRenderer>();
        tree.LightsRenderer.sharedMaterials = new[] { Verge, Mat("Red", Color.red) };
        tree.Mats = new[] { tree.LightsRenderer.sharedMaterials[1], Mat("Green", Color.green), Mat("Blue", Color.blue) };
        tree.MaterialSlot = 1;
        // An effect zone spans the road; the map gives it outdoors (1) or indoors (0) and 2 for snow.
        IWEffectTrigger zone = Runtime.CreatePrefab("EffectZone").AddComponent<IWEffectTrigger>();
        BoxCollider box = zone.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(2, 6, 20);
        box.isTrigger = true;
        WorldAssets.Assets = WorldAssets.Assets.Concat(new[] { sl.gameObject, tree.gameObject, zone.gameObject }).ToArray();
        Runtime.RegisterScene(TrafficScene, BuildTraffic);
    }

    static partial void AddWeather(IWClimate climate)
    {
        climate.NightMatMaps = new[] { new MaterialMap { Target = Lamp, Active = Mat("Lamp lit", Color.yellow), Inactive = Mat("Lamp off", Color.gray) } };
        climate.SnowMatMaps = new[] { new MaterialMap { Target = Verge, Active = Mat("Snow", Color.white), Inactive = Mat("Grass", Color.green) } };
    }

    static void BuildTraffic()
    {
        TrafficSystem ts = Add<TrafficSystem>(null, "Traffic");
        ts.VehicleLimit = 4;
        ts.RemoveDistance = 200f;
        ts.RemoveOtherDirection = -120f;
        ts.BodyColors = new[] { Mat("Red", Color.red), Mat("Blue", Color.blue), Mat("Yellow", Color.yellow) };
        ts.Vehicles = new GameObject[6];
        for (int i = 0; i < ts.Vehicles.Length; i++)
        {
            GameObject car = Node("Car" + i, ts.gameObject);
            car.AddComponent<Rigidbody>().mass = 1200;
            BoxCollider b = car.AddComponent<BoxCollider>();
            b.size = new Vector3(2, 1.5f, 4);
            SimpleTraffic st = car.AddComponent<SimpleTraffic>();
            st.Body = Add<MeshRenderer>(car, "Body");
            st.Body.sharedMaterials = new[] { Mat("Glass", Color.black), Mat("Paint", Color.white) };
            st.BodyColorSlot = 1;
            ts.Vehicles[i] = car;
        }
    }

    static Material Mat(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };
}
