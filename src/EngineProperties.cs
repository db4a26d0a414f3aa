using UnityEngine;

/// <summary>
/// Catalogue entry of an engine: shop data and the drivetrain values it applies.
/// </summary>
public class EngineProperties : MonoBehaviour
{
    public int ID;
    public string Name;
    public string IAPId;
    public int Price;
    public int UnlockValue;
    public float ShiftTime;
    public float FuelConsumption;
    public float Tank;
    public float FinalDrive;
    public float[] Gears;
    public TorqueCurveData[] TorqueCurve;

    // Item 0 is the default and always owned; others are the local player's items.
    public bool Owned
    {
        get { return ID == 0 || LocalPlayer.Instance().IsItem(ID); }
        set
        {
            if (ID <= 0) return;
            if (value) LocalPlayer.Instance().AddItem(ID); else LocalPlayer.Instance().RemoveItem(ID);
        }
    }
}
