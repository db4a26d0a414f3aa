// Stand-in for the vehicle physics library's parts: Axles with Axle and Wheel data, FuelTank and SteeringWheel; they hold values only.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Wheel
{
    public GameObject model;
    public float suspensionRate = 30000f;
    public float lateralSlip, gripSlip, gripVelo;
}

[Serializable]
public class Axle
{
    public Wheel[] wheels = new Wheel[0];
    public float suspensionTravel = 0.2f;
    public float suspensionRate = 30000f;
}

public class Axles : MonoBehaviour
{
    public Axle frontAxle = new Axle(), rearAxle = new Axle();
    public Axle[] otherAxles = new Axle[0];

    /// <summary>The front, rear and other axles' wheels, in that order.</summary>
    public Wheel[] allWheels
    {
        get
        {
            var list = new List<Wheel>(frontAxle.wheels);
            list.AddRange(rearAxle.wheels);
            foreach (Axle a in otherAxles) list.AddRange(a.wheels);
            return list.ToArray();
        }
    }
}

/// <summary>Litres; the Drivetrain draws from currentFuel and adds to FuelConsumed.</summary>
public class FuelTank : MonoBehaviour
{
    public float tankCapacity = 100f, currentFuel = 100f, FuelConsumed;
}

public class SteeringWheel : MonoBehaviour
{
    public CarController carController;
}
