using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catalogue entry of a vehicle (shop data, prefab, its engines, wheels and paints) plus the
/// player's saved state of it. Item id 0 means the vehicle's default (first) item.
/// </summary>
public class VehicleProperties : MonoBehaviour
{
    public int ID;
    public string Name;
    public string IAPId;
    public GameObject Prefab;
    public EngineProperties[] Engines;
    public WheelProperties[] Wheels;
    public PaintProperties[] Paints;

    // Chosen accessory id per AccessoryType.
    private int[] _accessories = new int[Enum.GetValues(typeof(AccessoryType)).Length];
    // Below zero: never set, which reads as a full tank of the active engine.
    private float _fuel = -1f;
    private bool _snow;
    private bool _outside = true;

    public int DataIdx { get; set; }
    public bool Owned { get; set; }
    public int Jobs { get; set; }
    // Metres driven.
    public int Mileage { get; set; }
    public bool Ticket { get; set; }
    public string WorldMap { get; set; }
    public string SpawnCell { get; set; }
    public IDictionary State { get; set; }
    public int ActiveEngine { get; set; }
    public int ActiveWheel { get; set; }
    public int ActivePaint { get; set; }

    public float Fuel
    {
        get
        {
            if (_fuel >= 0f) return _fuel;
            EngineProperties e = GetEngine();
            return e ? e.Tank : 0f;
        }
        set { _fuel = value; }
    }

    public bool Snow
    {
        get { return _snow; }
    }

    public bool Outside
    {
        get { return _outside; }
    }

    public int[] Accessories
    {
        get { return _accessories; }
    }

    public void SetClimate(bool snow, bool outside)
    {
        _snow = snow;
        _outside = outside;
    }

    public int GetAccessory(AccessoryType t)
    {
        return _accessories[(int)t];
    }

    public void SetAccessory(AccessoryType t, int id)
    {
        _accessories[(int)t] = id;
    }

    public EngineProperties GetEngine()
    {
        return GetEngine(ActiveEngine);
    }

    public EngineProperties GetEngine(int id)
    {
        return Pick(Engines, Array.Find(Engines, p => p.ID == id));
    }

    public WheelProperties GetWheel()
    {
        return GetWheel(ActiveWheel);
    }

    public WheelProperties GetWheel(int id)
    {
        return Pick(Wheels, Array.Find(Wheels, p => p.ID == id));
    }

    public PaintProperties GetPaint()
    {
        return GetPaint(ActivePaint);
    }

    public PaintProperties GetPaint(int id)
    {
        return Pick(Paints, Array.Find(Paints, p => p.ID == id));
    }

    // An id the vehicle does not have gives its first item.
    private static T Pick<T>(T[] all, T found) where T : class
    {
        return found ?? (all.Length > 0 ? all[0] : null);
    }

    /// <summary>
    /// The save entry: "id" plus only the values that differ from a new vehicle, so an unowned,
    /// unchanged vehicle has one key. The setter reads the same keys back.
    /// </summary>
    public object Data
    {
        get
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["id"] = ID;
            if (Owned) d["owned"] = 1;
            if (Jobs != 0) d["jobs"] = Jobs;
            if (Mileage != 0) d["mileage"] = Mileage;
            if (_fuel >= 0f) d["fuel"] = _fuel;
            if (ActiveEngine != 0) d["engine"] = ActiveEngine;
            if (ActiveWheel != 0) d["wheel"] = ActiveWheel;
            if (ActivePaint != 0) d["paint"] = ActivePaint;
            if (Array.Exists(_accessories, a => a != 0)) d["accessories"] = _accessories;
            if (!string.IsNullOrEmpty(SpawnCell)) d["spawn"] = SpawnCell;
            if (!string.IsNullOrEmpty(WorldMap)) d["map"] = WorldMap;
            if (State != null && State.Count > 0) d["state"] = State;
            // Bit 1 snow, bit 2 inside.
            if (_snow || !_outside) d["climate"] = (_snow ? 1 : 0) | (_outside ? 0 : 2);
            if (Ticket) d["ticket"] = 1;
            return d;
        }
        set
        {
            IDictionary d = value as IDictionary;
            Owned = SSTools.GetDictInt("owned", d) != 0;
            Jobs = SSTools.GetDictInt("jobs", d);
            Mileage = SSTools.GetDictInt("mileage", d);
            _fuel = d.Contains("fuel") ? SSTools.GetDictFloat("fuel", d) : -1f;
            ActiveEngine = SSTools.GetDictInt("engine", d);
            ActiveWheel = SSTools.GetDictInt("wheel", d);
            ActivePaint = SSTools.GetDictInt("paint", d);
            IList acc = d["accessories"] as IList;
            for (int i = 0; i < _accessories.Length; i++)
            {
                _accessories[i] = acc != null && i < acc.Count ? Convert.ToInt32(acc[i]) : 0;
            }
            SpawnCell = SSTools.GetDictString("spawn", d);
            WorldMap = SSTools.GetDictString("map", d);
            State = d["state"] as IDictionary;
            int climate = SSTools.GetDictInt("climate", d);
            SetClimate((climate & 1) != 0, (climate & 2) == 0);
            Ticket = SSTools.GetDictInt("ticket", d) != 0;
        }
    }
}
