/*
 * Builds lookup tables from the VehicleProperties, TrailerProperties and CargoProperties
 * components under its own object, mapping catalog IDs to entries, and serves them to the rest of
 * the game. Initialize runs from Awake, and the Vehicles and Trailers getters run it again when
 * their arrays are missing, so callers that go through those properties work even before Awake.
 * GetVehicle, GetTrailer and GetCargo read the fields directly, so they need Initialize to have
 * run. The Data property saves and restores per-vehicle state as a list of dictionaries keyed by
 * vehicle id. UpdateActiveItems drops equipment the local player no longer holds, and the IAP
 * methods grant or revoke everything that shares a purchase id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameDataProperties : MonoBehaviour
{
    protected VehicleProperties[] _vehicles;
    protected TrailerProperties[] _trailers;
    /// <summary>
    /// Holds the position in _vehicles for each vehicle ID. The array has one more slot than there
    /// are vehicles, so IDs from 0 up to the vehicle count fit, and any ID with no vehicle maps to
    /// the default 0.
    /// </summary>
    protected int[] _vehicleidmap;
    protected int[] _traileridmap;
    /// <summary>
    /// Cargo is keyed by ID in a dictionary, so cargo IDs need not be dense. A duplicate cargo ID
    /// makes Initialize throw ArgumentException from Dictionary.Add.
    /// </summary>
    protected Dictionary<int, CargoProperties> _cargomap = new Dictionary<int, CargoProperties>(); 

    public void Initialize()
    {
        _vehicles = gameObject.GetComponentsInChildren<VehicleProperties>();
        _vehicleidmap = new int[_vehicles.Length + 1];
        for (int idx = 0; idx < _vehicles.Length; idx++)
        {
            // DataIdx gives each vehicle its own position, the same value that the ID map stores
            // for it.
            _vehicles[idx].DataIdx = idx;
            _vehicleidmap[_vehicles[idx].ID] = idx;
        }
        _trailers = gameObject.GetComponentsInChildren<TrailerProperties>();
        _traileridmap = new int[_trailers.Length + 1];
        for (int idx = 0; idx < _trailers.Length; idx++)
        {
            _trailers[idx].DataIdx = idx;
            _traileridmap[_trailers[idx].ID] = idx;
        }
        // Clearing first lets Initialize run again, as the getters do, without Add failing on IDs
        // that are already present.
        _cargomap.Clear();
        CargoProperties[] cargoarray = gameObject.GetComponentsInChildren<CargoProperties>();
        foreach (var it in cargoarray)
        {
            _cargomap.Add(it.ID, it);
        }
    }

    public VehicleProperties[] Vehicles
    {
        get
        {
            // An empty array is treated like a missing one, so if no vehicles were found the
            // lookup is retried on every access.
            if (_vehicles == null || _vehicles.Length == 0)
            {
                Initialize(); // for some reason the awake method didn't get called so initialized here
            }

            return _vehicles;
        }
    }

    public TrailerProperties[] Trailers
    {
        get
        {
            // Unlike Vehicles, only null triggers Initialize here; an empty trailer array is
            // returned as is.
            if (_trailers == null)
            {
                Initialize();
            }
            return _trailers;
        }
    }

    public VehicleProperties GetVehicle(int id)
    {
        // Negative IDs return null. Any other ID goes through the map: an ID with no vehicle
        // yields the vehicle at index 0, and an ID beyond the map's length throws
        // IndexOutOfRangeException.
        if (id < 0)
            return null;
        return _vehicles[_vehicleidmap[id]];
    }

    public TrailerProperties GetTrailer(int id)
    {
        return _trailers[_traileridmap[id]];
    }

    public CargoProperties GetCargo(int id)
    {
        // Unknown IDs return null rather than throwing.
        if (_cargomap.ContainsKey(id))
        {
            return _cargomap[id];
        }
        return null;
    }

    /// <summary>
    /// Finds the first trailer entry whose first prefab carries a Trailer of the requested type,
    /// then picks one of that entry's prefab variants. idx is both the requested variant and, on
    /// return, the one used. -1 asks for a random variant, an in-range index is used as is, and an
    /// out-of-range index falls back to 0; for example, with three variants, idx 5 returns variant
    /// 0 and sets idx to 0. When no entry matches, it returns null and leaves idx untouched.
    /// </summary>
    public GameObject GetTrailerPrefab(TrailerType type, ref int idx)
    {
        foreach(var it in Trailers)
        {
            var tr = it.Prefab[0].GetComponentInChildren<Trailer>();
            if (tr.Type == type)
            {
                if (idx == -1)
                {
                    if (it.Prefab.Length > 1)
                    {
                        // Random.Range with integers excludes the upper bound, so idx lands in 0
                        // to Length - 1.
                        idx = Random.Range(0, it.Prefab.Length);
                        return it.Prefab[idx];
                    }
                    idx = 0;
                    return it.Prefab[idx];
                }
                else if (idx < it.Prefab.Length)
                {
                    return it.Prefab[idx];
                }
                idx = 0;
                return it.Prefab[idx];
            }
        }
        return null;
    }

    public System.Object Data
    {
        get
        {
            Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
            List<System.Object> vehiclesData = new List<System.Object>();
            // Uses the Vehicles property rather than the field so that an uninitialized catalog is
            // built first.
            foreach (var vehicle in Vehicles)
            {
                var vdata = vehicle.Data;
                // only serialize vehicles you own and/or accessories you have
                var vdict = (vdata as System.Collections.IDictionary);
                // A vehicle's Data is kept only when its dictionary has more than one key.
                if (vdict.Keys.Count > 1)
                {
                    vehiclesData.Add(vdata);
                }
            }
            // The result has a single key, "Vehicles", holding the kept dictionaries; this is the
            // same shape the setter reads back.
            data.Add("Vehicles", vehiclesData);
            return data;
        }
        set
        {
            Dictionary<string, System.Object> dict = value as Dictionary<string, System.Object>;
            IList vehiclesdata = dict["Vehicles"] as IList;
            foreach (var vdata in vehiclesdata)
            {
                var vdict = (vdata as System.Collections.IDictionary);
                var vid = SSTools.GetDictInt("id", vdict);
                // The Vehicles getter is evaluated before the index expression, so Initialize has
                // already filled _vehicleidmap when it is read. Each saved dictionary must carry
                // an "id" key, and vehicles absent from the saved list keep their current Data.
                Vehicles[_vehicleidmap[vid]].Data = vdata;
            }
        }
    }

    // resets active items to 0 if you don't own the current ones, returns true if one or more items were updated
    public bool UpdateActiveItems()
    {
        var local = LocalPlayer.Instance();
        bool changed = false;
        foreach (var v in Vehicles)
        {
            if (!local.IsItem(v.ActiveEngine))
            {
                v.ActiveEngine = 0;
                changed = true;
            }
            if (!local.IsItem(v.ActivePaint))
            {
                v.ActivePaint = 0;
                changed = true;
            }
            if (!local.IsItem(v.ActiveWheel))
            {
                v.ActiveWheel = 0;
                changed = true;
            }
            // Accessory slots are walked by index, and each index is cast to AccessoryType, so
            // slot i is read and reset through the accessor for type i.
            for (int i = 0; i < v.Accessories.Length; ++i)
            {
                if (!local.IsItem(v.GetAccessory((AccessoryType)i)))
                {
                    v.SetAccessory((AccessoryType)i, 0);
                    changed = true;
                }
            }
        }
        return changed;
    }

    protected void Awake()
    {
        // DontDestroyOnLoad keeps this catalog alive across scene loads, so GameManager.GameData
        // can find it again by name.
        DontDestroyOnLoad(gameObject);
        Initialize();
    }

    /// <summary>
    /// Scans every vehicle, so one purchase id can unlock several things. Vehicles whose IAPId
    /// matches become owned. Matching paints, engines and wheels, plus matching accessories listed
    /// on the vehicle prefab's VehicleInputManager, are added to the given player's items.
    /// </summary>
    public void UnlockLocalIap(string id, LocalPlayer local)
    {
        foreach(var v in Vehicles)
        {
            if (v.IAPId == id)
            {
                v.Owned = true;
            }
            foreach (var u in v.Paints)
            {
                if (u.IAPId == id)
                {
                    local.AddItem(u.ID);
                }
            }
            foreach (var u in v.Engines)
            {
                if (u.IAPId == id)
                {
                    local.AddItem(u.ID);
                }
            }
            foreach (var u in v.Wheels)
            {
                if (u.IAPId == id)
                {
                    local.AddItem(u.ID);
                }
            }
            var vim = v.Prefab.GetComponent<VehicleInputManager>();
            foreach (var u in vim.Accessories)
            {
                if (u.IAPId == id)
                {
                    local.AddItem(u.ID);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors UnlockLocalIap: it clears ownership and removes the same matching item IDs from the
    /// player.
    /// </summary>
    public void LockLocalIap(string id, LocalPlayer local)
    {
        foreach (var v in Vehicles)
        {
            if (v.IAPId == id)
            {
                v.Owned = false;
            }
            foreach (var u in v.Paints)
            {
                if (u.IAPId == id)
                {
                    local.RemoveItem(u.ID);
                }
            }
            foreach (var u in v.Engines)
            {
                if (u.IAPId == id)
                {
                    local.RemoveItem(u.ID);
                }
            }
            foreach (var u in v.Wheels)
            {
                if (u.IAPId == id)
                {
                    local.RemoveItem(u.ID);
                }
            }
            var vim = v.Prefab.GetComponent<VehicleInputManager>();
            foreach (var u in vim.Accessories)
            {
                if (u.IAPId == id)
                {
                    local.RemoveItem(u.ID);
                }
            }
        }
    }

    public void UpdateXP(float change)
    {

    }
}
