using UnityEngine;

/// <summary>
/// A traffic vehicle that takes priority at waypoints (the traffic here is SimpleTraffic).
/// </summary>
public class TrafficLogic : MonoBehaviour
{
}
