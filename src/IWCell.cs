using UnityEngine;

/// <summary>
/// A map cell. The prefab declares the sides the cell can be left by (Exits), the traffic
/// waypoints where roads enter and leave it on each side, and an optional route arrow per exit
/// side. The world manager places it at grid cell X, Y (x east, y north).
/// </summary>
public class IWCell : MonoBehaviour
{
    public IWDirection Exits;

    public TrafficWaypoint[] TrafficNorthEntries;
    public TrafficWaypoint[] TrafficSouthEntries;
    public TrafficWaypoint[] TrafficWestEntries;
    public TrafficWaypoint[] TrafficEastEntries;
    public TrafficWaypoint[] TrafficNorthExits;
    public TrafficWaypoint[] TrafficSouthExits;
    public TrafficWaypoint[] TrafficWestExits;
    public TrafficWaypoint[] TrafficEastExits;

    public GameObject NorthArrow;
    public GameObject SouthArrow;
    public GameObject WestArrow;
    public GameObject EastArrow;

    protected GameObject _activeDirectionArrow;

    public int X { get; private set; }
    public int Y { get; private set; }

    /// <summary>
    /// The point that sits on the cell's grid position.
    /// </summary>
    protected virtual Transform Origin
    {
        get { return transform; }
    }

    public IWAsset[] Assets
    {
        get { return GetComponentsInChildren<IWAsset>(true); }
    }

    public string GetKey()
    {
        return X + "_" + Y;
    }

    /// <summary>
    /// Sets the grid cell and moves the cell so that its Origin is at position.
    /// </summary>
    public void Place(int x, int y, Vector3 position)
    {
        X = x;
        Y = y;
        Transform o = Origin;
        transform.position += position - ((o != null) ? o.position : transform.position);
    }

    public bool IsExit(IWDirection d)
    {
        return (Exits & d) != 0;
    }

    public bool IsNorthEntry(TrafficWaypoint wp)
    {
        return GetEntrySide(wp) == IWDirection.IWNorth;
    }

    public bool IsSouthEntry(TrafficWaypoint wp)
    {
        return GetEntrySide(wp) == IWDirection.IWSouth;
    }

    public bool IsWestEntry(TrafficWaypoint wp)
    {
        return GetEntrySide(wp) == IWDirection.IWWest;
    }

    public bool IsEastEntry(TrafficWaypoint wp)
    {
        return GetEntrySide(wp) == IWDirection.IWEast;
    }

    /// <summary>
    /// The entry waypoints of one side; never null.
    /// </summary>
    public TrafficWaypoint[] GetEntries(IWDirection side)
    {
        TrafficWaypoint[] e = null;
        if (side == IWDirection.IWNorth) e = TrafficNorthEntries;
        if (side == IWDirection.IWSouth) e = TrafficSouthEntries;
        if (side == IWDirection.IWWest) e = TrafficWestEntries;
        if (side == IWDirection.IWEast) e = TrafficEastEntries;
        return e ?? new TrafficWaypoint[0];
    }

    /// <summary>
    /// The side whose entries hold wp, or IWNone.
    /// </summary>
    public IWDirection GetEntrySide(TrafficWaypoint wp)
    {
        if (wp != null)
        {
            for (int s = 1; s <= 8; s <<= 1)
            {
                if (System.Array.IndexOf(GetEntries((IWDirection)s), wp) >= 0)
                {
                    return (IWDirection)s;
                }
            }
        }
        return IWDirection.IWNone;
    }

    /// <summary>
    /// Adds every entry and exit waypoint with its side to the two lists; returns entries.
    /// </summary>
    public BetterList<IWRoadData> GetAllTrafficEntries(BetterList<IWRoadData> entries, BetterList<IWRoadData> exits)
    {
        AddRoads(entries, IWDirection.IWNorth, TrafficNorthEntries);
        AddRoads(entries, IWDirection.IWSouth, TrafficSouthEntries);
        AddRoads(entries, IWDirection.IWWest, TrafficWestEntries);
        AddRoads(entries, IWDirection.IWEast, TrafficEastEntries);
        AddRoads(exits, IWDirection.IWNorth, TrafficNorthExits);
        AddRoads(exits, IWDirection.IWSouth, TrafficSouthExits);
        AddRoads(exits, IWDirection.IWWest, TrafficWestExits);
        AddRoads(exits, IWDirection.IWEast, TrafficEastExits);
        return entries;
    }

    private static void AddRoads(BetterList<IWRoadData> list, IWDirection side, TrafficWaypoint[] wps)
    {
        if (wps == null)
        {
            return;
        }
        foreach (TrafficWaypoint wp in wps)
        {
            IWRoadData rd = new IWRoadData();
            rd.direction = side;
            rd.waypoint = wp;
            list.Add(rd);
        }
    }

    /// <summary>
    /// Shows the arrow of the exit side (the entry does not matter here) in place of the one
    /// showing; a side without an arrow leaves it as it is.
    /// </summary>
    public virtual void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        GameObject a = null;
        if (cellexit == IWDirection.IWNorth) a = NorthArrow;
        if (cellexit == IWDirection.IWSouth) a = SouthArrow;
        if (cellexit == IWDirection.IWWest) a = WestArrow;
        if (cellexit == IWDirection.IWEast) a = EastArrow;
        if (a != null)
        {
            if (_activeDirectionArrow) _activeDirectionArrow.SetActive(false);
            a.SetActive(true);
            _activeDirectionArrow = a;
        }
    }

    public virtual void HideDirectionArrow()
    {
        if (_activeDirectionArrow) _activeDirectionArrow.SetActive(false);
        _activeDirectionArrow = null;
    }

    /// <summary>
    /// Cells hold no characters in this project, so there is nothing to pause.
    /// </summary>
    public void SuspendNPCs()
    {
    }

    public void ResumeNPCs()
    {
    }
}
