using System;

/// <summary>
/// Sides of a map cell. Bit flags, so several sides combine into a mask; IWNone is no side.
/// </summary>
[Flags]
public enum IWDirection
{
    IWNone = 0,
    IWNorth = 1,
    IWSouth = 2,
    IWWest = 4,
    IWEast = 8
}
