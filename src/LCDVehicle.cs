/*
 * Fills the garage readout with the vehicle's name, its engine's peak power and torque, its gear
 * count, its completed jobs and its mileage, or with dashes and blanks when either the vehicle or
 * the drivetrain is missing.
 */
using UnityEngine;

public class LCDVehicle : MonoBehaviour
{
    public UILabel VehicleName;
    public UILabel EnginePower;
    public UILabel Property1;
    public UILabel Property2;
    public UILabel Property3;
    public UILabel Mileage;
    
    public void SetVehicle(VehicleProperties vp, Drivetrain drive)
    {
        if (vp && drive)
        {
            VehicleName.text = vp.Name;
            EnginePower.text = LCDEngine.GetMaxPower(vp.GetEngine()) + "HP";                     
            Property1.text = LCDEngine.GetMaxTorque(vp.GetEngine()) + "Nm";            
            // The count is the ratio array length minus two, so 8 ratios show as "6 gears".
            Property2.text = (drive.gearRatios.Length - 2).ToString() + " gears";
            Property3.text = vp.Jobs.ToString() + (vp.Jobs == 1 ? " job" : " jobs");
            // Integer division drops the remainder, so a mileage of 12999 shows as "12 km".
            Mileage.text = (vp.Mileage / 1000) + " km";
        }
        else
        {
            VehicleName.text = "-";
            EnginePower.text = "-hp";            
            Property1.text = string.Empty;            
            Property2.text = string.Empty;
            Property3.text = string.Empty;
            Mileage.text = "-km";
        }
    }
}
