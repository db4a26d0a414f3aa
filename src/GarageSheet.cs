/*
 * Shows the player's current vehicle in the garage and routes to the vehicle, powertrain, wheels,
 * paint and accessory sheets. SpawnVehicle instantiates the vehicle prefab at the spawn point as a
 * showroom model, with its input manager disabled and its exterior objects hidden. SetProperties
 * then applies the stored vehicle configuration and fills the LCD readout. The wheels, paints and
 * accessories sheets receive the spawned model's input manager before activation, so a vehicle
 * must already be spawned when they open.
 */
using UnityEngine;

public class GarageSheet : CTSMenuSheet
{
    public UILabel FuelLevel;
    public LCDVehicle LCD;
    public MenuSheet VehiclesSheet;
    public MenuSheet PowerTrain;
    public WheelsSheet Wheels;
    public PaintsSheet Paints;
    public AccessorySheet Accessories;
    public Transform VehicleSpawnLocation;
    public CameraPathAnimator ToWheelsAnim;
    public CameraPathAnimator ToAccessoriesAnim;

    private GameObject _activeVehicle;
    private int _spawnedid = -1;

    public void SpawnVehicle(int id)
    {
        // Respawning the same id is skipped, so repeated calls keep the existing model; the id is
        // recorded even when no vehicle data exists, so an unknown id is not retried either.
        if (_spawnedid == id) return;
        if (_activeVehicle) GameObject.DestroyObject(_activeVehicle);
        _activeVehicle = null;

        VehicleProperties vp = _data.GetVehicle(id);
        _spawnedid = id;
        if (vp == null) return;
                
        _activeVehicle = GameObject.Instantiate(vp.Prefab, VehicleSpawnLocation.position, VehicleSpawnLocation.rotation);
        VehicleInputManager inputMgr = _activeVehicle.GetComponent<VehicleInputManager>();
        inputMgr.enabled = false;
        foreach (GameObject obj in inputMgr.ExteriorObjects)
        {
            obj.SetActive(false);
        }
        Drivetrain dt = _activeVehicle.GetComponent<Drivetrain>();
        dt.canStall = true;

        SetProperties(vp);
    }

    public void OnVehicles()
    {
        _manager.ActivateSheet(VehiclesSheet, false, 0.6f);
    }

    public void OnPowertrain()
    {       
        _manager.ActivateSheet(PowerTrain, false, 0.6f);
    }

    public void OnWheels()
    {
        Wheels.VIM = _activeVehicle.GetComponent<VehicleInputManager>();
        // The camera animation plays only if the manager accepts the switch, and a refused switch
        // leaves the camera still. The manager splits the animation duration into a fade-out half
        // and a fade-in half, so the fades end with the camera move.
        if (_manager.ActivateSheet(Wheels, false, ToWheelsAnim.animationDuration)) ToWheelsAnim.PlayForward();
    }

    public void OnPaints()
    {
        Paints.VIM = _activeVehicle.GetComponent<VehicleInputManager>();
        _manager.ActivateSheet(Paints, false, 1.0f);
    }

    public void OnAccessories()
    {
        Accessories.VIM = _activeVehicle.GetComponent<VehicleInputManager>();
        if (_manager.ActivateSheet(Accessories, false, ToAccessoriesAnim.animationDuration)) ToAccessoriesAnim.PlayForward();
    }

    public void ResetProperties()
    {
        // Reapplies the stored properties to the spawned model without respawning it;
        // MenuGameManager calls this when owned items change.
        SetProperties(_data.GetVehicle(_spawnedid));
    }

    private void SetProperties(VehicleProperties vp)
    {
        if (_activeVehicle == null) return;
        if (vp == null) return;
        Drivetrain dt = _activeVehicle.GetComponent<Drivetrain>();
        VehicleInputManager inputMgr = _activeVehicle.GetComponent<VehicleInputManager>();
        inputMgr.SetProperties(vp);
        LCD.SetVehicle(vp, dt);
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        SpawnVehicle(_local.VehicleID);
        // SpawnVehicle returns early for an unchanged id without applying properties, so they are
        // applied here on every fade-in, even when the model is kept.
        VehicleProperties vp = _data.GetVehicle(_spawnedid);
        if (_activeVehicle != null && vp != null) SetProperties(vp);
    }
}
