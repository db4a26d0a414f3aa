using System;

/// <summary>
/// Trailer kinds as bit flags: a job's mask matches a trailer when they share a bit; 0 is no
/// trailer.
/// </summary>
[Flags]
public enum TrailerType
{
    None = 0,
    Flatbed = 1,
    Box = 2
}
