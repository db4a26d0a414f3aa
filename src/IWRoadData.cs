/*
 * Pairs a road direction with its traffic waypoint.
 */
using UnityEngine;

public class IWRoadData {
	public IWDirection direction;
	public TrafficWaypoint waypoint;
}
