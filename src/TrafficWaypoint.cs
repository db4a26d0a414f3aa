using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Waypoint entity representing a node in a traffic network
/// </summary>
[ExecuteInEditMode]
public class TrafficWaypoint : MonoBehaviour
{
    // Basic Paths
    public TrafficWaypoint[] Destinations;

    // Priority paths - other traffic must wait
    public TrafficWaypoint[] AdditionalPriorities;

    // travel direction opposite to current waypoint
    public TrafficWaypoint Opposite;

    public TurnDirection Turn;

    /// <summary>
    /// FindSpawns never spawns on a waypoint with a negative limit.
    /// </summary>
    public float SpeedLimit = 50;


    private List<TrafficLogic> _priorityVehicles;
    private List<SimpleTraffic> _simpleVehicles;
    HashSet<NPCAgent> _characters;

    private bool _stop;
    private Transform _transf;


    /// <summary>
    /// Caches the transform on first access.
    /// </summary>
    public Transform Transf
    {
        get
        {
            if (_transf == null)
            {
                _transf = transform;
            }
            return _transf;
        }
    }

    public bool Stop
    {
        get
        {
            return _stop;
        }
        set
        {
            _stop = value;
        }
    }

    /// <summary>
    /// Lists are created on first access, so callers never see null.
    /// </summary>
    public List<TrafficLogic> Vehicles
    {
        get
        {
            if (_priorityVehicles == null)
            {
                _priorityVehicles = new List<TrafficLogic>();
            }
            return _priorityVehicles;
        }
    }

    public List<SimpleTraffic> SimpleVehicles
    {
        get
        {
            if (_simpleVehicles == null)
            {
                _simpleVehicles = new List<SimpleTraffic>();
            }
            return _simpleVehicles;
        }
    }




	void Start ()
    {
	    
	}

    /// <summary>
    /// Returns null for missing or empty destinations. A null entry in the array can also be
    /// returned.
    /// </summary>
    public TrafficWaypoint GetNextWaypoint()
    {
        if (Destinations == null)
            return null;
        if (Destinations.Length == 0)
            return null;

        return Destinations[Random.Range(0, Destinations.Length)];
    }

    /// <summary>
    /// registers a new vehicle with priority logic on this waypoint
    /// </summary>
    public void AddPriorityVehicle(TrafficLogic go)
    {
        Vehicles.Add(go);
    }

    /// <summary>
    /// deregisters a vehicle with priority logic from this waypoint
    /// </summary>
    public void RemovePriorityVehicle(TrafficLogic go)
    {
        Vehicles.Remove(go);
    }

    /// <summary>
    /// return the number of priority vehicles on this waypoint
    /// </summary>
    public int GetPriorityVehicleCount()
    {
        return Vehicles.Count;
    }

    /// <summary>
    /// registers a new simple vehicle on this waypoint
    /// </summary>
    public void AddSimpleVehicle(SimpleTraffic go)
    {
        SimpleVehicles.Add(go);
    }
    /// <summary>
    /// deregisters a simple vehicle from this waypoint
    /// </summary>
    public void RemoveSimpleVehicle(SimpleTraffic go)
    {
        SimpleVehicles.Remove(go);
    }
    /// <summary>
    /// returns the number of simple vehicles on this waypoint
    /// </summary>
    public int GetSimpleVehicleCount()
    {
        return SimpleVehicles.Count;
    }
    public void AddCharacter(NPCAgent agent)
    {
        Characters.Add(agent);
    }
    public void RemoveCharacter(NPCAgent agent)
    {
        Characters.Remove(agent);
    }
    public HashSet<NPCAgent> Characters
    {
        get
        {
            if (_characters == null)
            {
                _characters = new HashSet<NPCAgent>();
            }
            return _characters;
        }
    }
    

    public bool Connect()
    {
        return false;
    }


    /// <summary>
    /// return a connection from waypoint start to end. Uses a breadth-first search.
    /// </summary>
    public static List<TrafficWaypoint> FindPath(TrafficWaypoint start, TrafficWaypoint end)
    {
        HashSet<TrafficWaypoint> _checked = new HashSet<TrafficWaypoint>();
        LinkedList<PathFinderData> _available = new LinkedList<PathFinderData>();

        _checked.Clear();
        _available.Clear();

        // The checked set and queue are new on every call, so the Clear calls have no effect.
        if (start == end)
            return null;

        _available.AddLast(new PathFinderData(null, start));
        return _FindPath(end, _checked, _available);
    }

    private static List<TrafficWaypoint> _FindPath(TrafficWaypoint end, HashSet<TrafficWaypoint> _checked, LinkedList<PathFinderData> _available)
    {
        // The linked list works as a FIFO queue walked by node pointer, and processed nodes are
        // never removed.
        LinkedListNode<PathFinderData> aValue = _available.First;

        List<TrafficWaypoint> _route = new List<TrafficWaypoint>();

        while (aValue != null)
        {
            PathFinderData aEntry = aValue.Value;
            if (aEntry.wp == end)
            {
                // reconstruct the reverse path
                while (aEntry != null)
                {
                    _route.Add(aEntry.wp);
                    aEntry = aEntry.parent;
                }
                _route.Reverse();
                return _route;
            }

            // Nodes are marked only when processed, so one waypoint can be queued more than once
            // before then. The first path found still has the fewest hops.
            _checked.Add(aEntry.wp);

            // walk all paths
            foreach (TrafficWaypoint cur in aEntry.wp.Destinations ?? new TrafficWaypoint[0])
            {
                if (cur == null || _checked.Contains(cur))
                    continue;
                _available.AddLast(new PathFinderData(aEntry, cur));
            }

            aValue = aValue.Next;
        }

        return null;
    }

    /// <summary>
    /// Search node; following parent links back to null gives the reversed route.
    /// </summary>
    public class PathFinderData
    {
        public PathFinderData parent;
        public TrafficWaypoint wp;

        public PathFinderData(PathFinderData p, TrafficWaypoint w)
        {
            parent = p;
            wp = w;
        }
    }

}
