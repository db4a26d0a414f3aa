using UnityEngine;

/// <summary>
/// Added to the player's vehicle. The world manager keeps Cell up to date; Waypoint is the last
/// traffic waypoint the vehicle crossed in its direction (or the one it entered the cell by).
/// </summary>
public class IWPlayer : MonoBehaviour
{
    private static IWPlayer _instance;

    public static IWPlayer Instance
    {
        get { return _instance; }
    }

    public IWCell Cell { get; set; }

    public TrafficWaypoint Waypoint { get; set; }

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void Reset()
    {
        Cell = null;
        Waypoint = null;
    }

    /// <summary>
    /// Waypoints crossed against their direction (90° or more off) are ignored.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();
        if (tw && Vector3.Angle(transform.forward, tw.Transf.forward) < 90f)
        {
            Waypoint = tw;
        }
    }
}
