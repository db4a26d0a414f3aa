using UnityEngine;

/// <summary>
/// Game manager of a driving scene: holds the main camera and spawns the local player's vehicle
/// from the catalogue at the spawn point.
/// </summary>
public class CarGameManager : GameManager
{
    public Camera MainCamera;
    public int LocalTestVehicle;

    protected GameObject _localVehicle;

    public GameObject LocalVehicle
    {
        get { return _localVehicle; }
    }

    /// <summary>
    /// The far clip of low quality; by default the camera keeps its own.
    /// </summary>
    protected virtual float GetLowQualityCameraFarClip()
    {
        return MainCamera.farClipPlane;
    }

    /// <summary>
    /// Where the vehicle starts; by default at this manager.
    /// </summary>
    protected virtual Transform GetSpawnPoint(int vehicleid)
    {
        return transform;
    }

    protected virtual void SpawnLocalVehicle(int vehicleID)
    {
        VehicleProperties vp = GameData.GetVehicle(vehicleID);
        Transform sp = GetSpawnPoint(vehicleID);
        _localVehicle = Instantiate(vp.Prefab, sp.position, sp.rotation);
        _localPlayer = _localVehicle;
    }

    /// <summary>
    /// The traffic waypoint the player's vehicle last crossed, or null.
    /// </summary>
    public virtual TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        VehicleInputManager vim = _localVehicle ? _localVehicle.GetComponent<VehicleInputManager>() : null;
        return vim ? vim.Waypoint : null;
    }
}
