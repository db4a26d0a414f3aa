using UnityEngine;

/// <summary>The cargo parts of the catalogue (placeholder art), added after it is built: the
/// trailers get a trigger to be found by, the tow stand-in and the slot a reset repaints; the
/// trailers of type 4 and up are the light truck's (a light cargo whose trailer body is towed);
/// the light cargo CTSGameManager.LightCargoPrefab names; each vehicle a "TowPoint", and the light
/// truck its own cargo part (the load it shows, the parking trigger finds it) and its trailer type.</summary>
public static partial class Catalogue
{
    public const TrailerType LightTrailer = (TrailerType)4;
    public static GameObject LightCargoPrefab;

    static partial void AddCargoParts()
    {
        foreach (TrailerProperties tp in GameDataPrefab.GetComponentsInChildren<TrailerProperties>(true))
        {
            Trailer t = tp.Prefab[0].GetComponent<Trailer>();
            if (t.Type >= LightTrailer)
            {
                tp.Prefab = new[] { BuildLightTrailer(tp.name, t.Type) };
                continue;
            }
            Trigger(t.gameObject, new Vector3(3.5f, 4, 13));
            t.Anchor.localPosition = new Vector3(0, 1.2f, 5.5f);
            t.DefaultMaterialSlot = 1;
            t.DefaultMaterial = t.Renderer.sharedMaterials[1];
            t.gameObject.AddComponent<TowStandIn>();
        }
        foreach (VehicleProperties vp in GameDataPrefab.GetComponentsInChildren<VehicleProperties>(true))
        {
            GameObject go = vp.Prefab;
            LightTruck lt = go.GetComponent<LightTruck>();
            Transform tow = Scenes.Node("TowPoint", go).transform;
            tow.localPosition = new Vector3(0, lt ? 0.6f : 1.2f, lt ? -2.8f : -2.5f);
            if (!lt) continue;
            lt.TrailerTowPoint = tow;
            lt.Trailer = LightTrailer;
            LightCargo own = go.AddComponent<LightCargo>();
            own.CargoRenderer = Model(go, "Load");
            own.DefaultMaterial = own.CargoRenderer.sharedMaterial;
            lt.VisualCargo = own.CargoRenderer.gameObject;
            lt.VisualCargo.SetActive(false);
        }
        LightCargoPrefab = Runtime.CreatePrefab("LightCargo");
        Load(LightCargoPrefab, LightCargoPrefab, new Vector3(3, 3, 3));
    }

    // A light cargo waiting at a depot: its pickup trigger and marker, and the load's renderer.
    static LightCargo Load(GameObject go, GameObject loadParent, Vector3 trigger)
    {
        LightCargo lc = go.AddComponent<LightCargo>();
        Trigger(go, trigger);
        lc.Effect = Scenes.Node("Pickup", go);
        lc.CargoRenderer = Model(loadParent, "Load");
        lc.DefaultMaterial = lc.CargoRenderer.sharedMaterial;
        return lc;
    }

    // The light cargo with its trailer body: the body (LTTrailer) leaves the cargo while towed and
    // carries the load, so the load stays with the trailer when it is left at a depot.
    static GameObject BuildLightTrailer(string name, TrailerType type)
    {
        GameObject go = Runtime.CreatePrefab(name);
        GameObject body = Scenes.Node("Body", go);
        LightCargo lc = Load(go, body, new Vector3(3, 3, 6));
        LTTrailer lt = lc.Trailer = body.AddComponent<LTTrailer>();
        lt.Type = type;
        lt.TrailerRigidBody = body.AddComponent<Rigidbody>();
        lt.TrailerRigidBody.mass = 700;
        lt.Connection = body.AddComponent<ConfigurableJoint>();
        Axles axles = body.AddComponent<Axles>();
        axles.frontAxle.wheels = Wheels(body, "WheelL", "WheelR");
        lt.TrailerAxles = new[] { axles };
        lt.TrailerComponents = new[] { body };
        lt.SpawnLocation = Scenes.Node("SpawnLocation", body).transform;
        lt.Anchor = Scenes.Node("Anchor", body).transform;
        lt.Anchor.localPosition = new Vector3(0, 0.6f, 2.5f);
        lt.Renderer = Model(body, "Frame", 2);
        body.AddComponent<TowStandIn>();
        return go;
    }

    static void Trigger(GameObject go, Vector3 size)
    {
        BoxCollider b = go.AddComponent<BoxCollider>();
        b.size = size;
        b.isTrigger = true;
    }
}

/// <summary>Stand-in for the tow joint's physics (the engine stand-in has no joints): while a truck
/// tows this trailer, as the player's cargo or the body its ConfigurableJoint holds, the trailer's
/// Anchor stays on the truck's "TowPoint", in line with the truck.</summary>
public class TowStandIn : MonoBehaviour
{
    void LateUpdate()
    {
        Trailer t = GetComponent<Trailer>();
        CTSGameManager gm = GameManager.Instance() as CTSGameManager;
        Rigidbody held = t.Joint ? t.Joint.connectedBody : null;
        Transform truck = held ? held.transform : gm && gm.VIM && gm.VIM.Cargo == t ? gm.VIM.transform : null;
        if (!truck) return;
        transform.rotation = truck.rotation;
        transform.position += truck.Find("TowPoint").position - t.Anchor.position;
    }
}
