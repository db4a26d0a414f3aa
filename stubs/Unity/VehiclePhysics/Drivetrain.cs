// Stand-in for the vehicle physics library's Drivetrain: a plain longitudinal model of engine, gearbox and fuel, stepped by CarController.
using System;
using UnityEngine;

[Serializable]
public class TorqueCurveData
{
    public int torque;
    public float rpm;
}

public class Drivetrain : MonoBehaviour
{
    /// <summary>Index firstReverse (0) is reverse, neutral (1) is neutral, first (2) and up are the forward gears.</summary>
    public float[] gearRatios = { -4.5f, 0f, 4.5f, 2.7f, 1.8f, 1.3f, 1f, 0.8f };
    public int gear = 1;
    public int firstReverse = 0, neutral = 1, first = 2;
    public float finalDriveRatio = 3.5f;
    public float minRPM = 800f, maxRPM = 6000f;
    /// <summary>Used when there is no torque curve; CalcValues sets it (Nm) and maxPower (kW) from the curve.</summary>
    public float maxTorque = 400f, maxPower;
    public TorqueCurveData[] engineTorqueCurve = new TorqueCurveData[0];
    public float rpm;
    /// <summary>Speed in m/s, negative when moving backward.</summary>
    public float velo;
    /// <summary>Mass to accelerate; 0 means the Rigidbody's mass.</summary>
    public float totalMass;
    public float wheelRadius = 0.5f, brakeDeceleration = 8f;
    /// <summary>Fuel drawn from the first tank; filled from this object's FuelTanks when left empty.</summary>
    public FuelTank[] fuelTanks = new FuelTank[0];
    /// <summary>Scales fuel use: litres per 100 km at 72 km/h, half throttle and half maxRPM.</summary>
    public float fuelConsumptionAtConstantSpeed = 30f;
    /// <summary>How fast a stopped engine spins down.</summary>
    public float engineFrictionFactor = 0.25f;
    public float shiftTime = 0.5f;
    public bool automatic = true, autoReverse = true, shifter, canStall, grindGears;

    bool _ignition = true, _running;
    float _boost = 1f;

    public float FakeVeloKmh => Mathf.Abs(velo) * 3.6f;

    /// <summary>Switching it off stops the engine; switching it on does not start it.</summary>
    public bool ignition
    {
        get => _ignition;
        set { _ignition = value; if (!value) _running = false; }
    }

    bool OutOfFuel => fuelTanks.Length > 0 && fuelTanks[0].currentFuel <= 0f;

    void Awake()
    {
        if (fuelTanks == null || fuelTanks.Length == 0) fuelTanks = GetComponents<FuelTank>();
    }

    public void StartEngine()
    {
        if (!_ignition || OutOfFuel) return;
        _running = true;
        rpm = Mathf.Max(rpm, minRPM);
    }

    public void SetTorqueCurve(TorqueCurveData[] curve, bool copy)
    {
        curve = curve ?? new TorqueCurveData[0];
        engineTorqueCurve = copy ? Array.ConvertAll(curve, d => new TorqueCurveData { torque = d.torque, rpm = d.rpm }) : curve;
    }

    /// <summary>boost scales the torque; maxRPM becomes the curve's top rpm. The flag is unused.</summary>
    public void CalcValues(float boost, bool b)
    {
        _boost = boost;
        if (engineTorqueCurve.Length == 0) return;
        maxTorque = maxPower = 0f;
        foreach (TorqueCurveData d in engineTorqueCurve)
        {
            maxTorque = Mathf.Max(maxTorque, d.torque * boost);
            maxPower = Mathf.Max(maxPower, d.torque * boost * d.rpm / 9548.8f);
        }
        float top = engineTorqueCurve[engineTorqueCurve.Length - 1].rpm;
        if (top > minRPM) maxRPM = top;
    }

    float Ratio(int g) => g == neutral || g < 0 || g >= gearRatios.Length ? 0f : Mathf.Abs(gearRatios[g]) * finalDriveRatio;

    float WheelRpm(int g) => Mathf.Abs(velo) / wheelRadius * Ratio(g) * 9.5493f;

    float Torque(float r)
    {
        TorqueCurveData[] c = engineTorqueCurve;
        if (c.Length == 0) return maxTorque;
        if (r <= c[0].rpm) return c[0].torque * _boost;
        for (int i = 1; i < c.Length; i++)
            if (r <= c[i].rpm) return Mathf.Lerp(c[i - 1].torque, c[i].torque, (r - c[i - 1].rpm) / (c[i].rpm - c[i - 1].rpm)) * _boost;
        return c[c.Length - 1].torque * _boost;
    }

    /// <summary>One physics step: gear selection, engine, fuel, then speed.</summary>
    public void Step(float throttle, float brake, float clutch, bool startEngine, int targetGear, float dt)
    {
        throttle = Mathf.Clamp01(throttle);
        if (targetGear >= 0 && targetGear < gearRatios.Length) gear = targetGear;
        if (startEngine) StartEngine();
        if (automatic && _running && gear >= first)
        {
            if (gear + 1 < gearRatios.Length && WheelRpm(gear) > 0.85f * maxRPM) gear++;
            else if (gear > first && WheelRpm(gear - 1) < 0.7f * maxRPM) gear--;
        }

        bool coupled = Ratio(gear) > 0f && clutch < 0.5f;
        float wheelRpm = coupled ? WheelRpm(gear) : 0f;
        if (_running && canStall && !automatic && coupled && throttle < 0.1f && wheelRpm < 0.5f * minRPM) _running = false;
        float force = 0f;
        if (_running)
        {
            if (coupled)
            {
                rpm = Mathf.Clamp(wheelRpm, minRPM, maxRPM);
                if (wheelRpm < maxRPM) force = Torque(rpm) * throttle * Ratio(gear) / wheelRadius;
            }
            else rpm = Mathf.MoveTowards(rpm, minRPM + throttle * (maxRPM - minRPM), maxRPM * dt);

            if (fuelTanks.Length > 0)
            {
                FuelTank tank = fuelTanks[0];
                float used = Mathf.Min(tank.currentFuel, fuelConsumptionAtConstantSpeed * (0.1f + throttle) * rpm / maxRPM * dt / 1500f);
                tank.currentFuel -= used;
                tank.FuelConsumed += used;
                if (OutOfFuel) _running = false;
            }
        }
        else rpm = Mathf.MoveTowards(rpm, 0f, maxRPM * engineFrictionFactor * 2f * dt);

        Rigidbody rb = GetComponent<Rigidbody>();
        float mass = totalMass > 0f ? totalMass : rb ? rb.mass : 1000f;
        velo += (gear == firstReverse ? -force : force) / mass * dt;
        velo = Mathf.MoveTowards(velo, 0f, (brake * brakeDeceleration + 0.2f + 0.0005f * velo * velo) * dt);
    }
}
