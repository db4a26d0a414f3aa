using UnityEngine;

/// <summary>The services' part of the world's assets (placeholder art): the ferry landing's ramp, its
/// west entry where the ferry unloads, is tagged "NoTruckSpawn", so help puts a truck on the road out
/// of the cell instead and traffic does not spawn there.</summary>
public static partial class Scenes
{
    static partial void RegisterServices() => WorldAssets.Cells[4].GetComponent<IWCell>().TrafficWestEntries[0].tag = "NoTruckSpawn";
}
