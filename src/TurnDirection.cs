/// <summary>
/// Which way the road turns at a traffic waypoint.
/// </summary>
public enum TurnDirection
{
    Straight,
    Left,
    Right
}
