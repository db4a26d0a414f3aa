using System.Collections;

/// <summary>
/// One batch of play statistics, kept in the dictionary it wraps (an entry of the profile's
/// "stats" list), so saving the profile saves it and the server receives it as is.
/// </summary>
public class Stats
{
    private IDictionary _dict;

    public Stats(IDictionary d)
    {
        _dict = d;
    }

    public IDictionary Dict
    {
        get { return _dict; }
    }

    public IDictionary StatDict
    {
        get { return _dict; }
    }

    public int VehicleId
    {
        set { _dict["vehicle"] = value; }
    }

    public int PlayTime
    {
        set { _dict["playtime"] = value; }
    }

    public int Distance
    {
        get { return SSTools.GetDictInt("distance", _dict); }
        set { _dict["distance"] = value; }
    }

    public int Jobs
    {
        get { return SSTools.GetDictInt("jobs", _dict); }
        set { _dict["jobs"] = value; }
    }

    public float Fuel
    {
        get { return SSTools.GetDictFloat("fuel", _dict); }
        set { _dict["fuel"] = value; }
    }
}
