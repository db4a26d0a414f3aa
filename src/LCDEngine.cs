/*
 * Fills labels with an engine's name, peak power, peak torque, shift time, fuel consumption and
 * tank size, or with placeholder dashes when no engine is given. The two static helpers scan the
 * engine's torque curve and are also used by the vehicle readout.
 */
using UnityEngine;

public class LCDEngine : MonoBehaviour
{
    public UILabel Name;
    public UILabel Power;
    public UILabel Torque;
    public UILabel ShiftTime;
    public UILabel FuelConsumption;
    public UILabel TankSize;

    public void SetEngine(EngineProperties ep)
    {
        if (ep)
        {
            Name.text = ep.Name;
            Power.text = GetMaxPower(ep).ToString() + "HP";
            Torque.text = GetMaxTorque(ep).ToString() + "Nm";
            ShiftTime.text = "Shift time " + ep.ShiftTime.ToString() + "s";
            FuelConsumption.text = ep.FuelConsumption.ToString() + " L/100km";
            TankSize.text = "Tank " + ep.Tank.ToString() + "L";
        }
        else
        {
            Name.text = "-";
            Power.text = "-kw";
            Torque.text = "-Nm";
            ShiftTime.text = "Shift time -s";
            FuelConsumption.text = "-L/100km";
            TankSize.text = "Tank -L";
        }
    }

    /// <summary>
    /// Power is computed for each curve point from torque times rpm, and the largest rounded value
    /// is scaled to the displayed figure. For example, 400 torque at 2000 rpm gives round(83.78) =
    /// 84, then round(84 * 1.359) = 114. An empty curve yields 0.
    /// </summary>
    public static int GetMaxPower(EngineProperties ep)
    {
        int max = 0;
        foreach (TorqueCurveData data in ep.TorqueCurve)
        {
            int cur = Mathf.RoundToInt(data.torque * data.rpm / 9548.8f);
            if (cur > max) max = cur;
        }
        return Mathf.RoundToInt(max * 1.359f);
    }

    public static int GetMaxTorque(EngineProperties ep)
    {
        // Returns the highest torque on the curve, or 0 when the curve is empty.
        int max = 0;
        foreach (TorqueCurveData data in ep.TorqueCurve)
        {
            if (data.torque > max) max = data.torque;
        }
        return max;
    }
}
