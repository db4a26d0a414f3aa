using UnityEngine;

/// <summary>
/// Tilt input (InputMode.eTilt): steers by tilting the device sideways (the accelerometer's x,
/// full lock at half a g with sensitivity 1); the pedals are on-screen buttons, as in
/// ButtonPlayerInput.
/// </summary>
public class TiltPlayerInput : PlayerInput
{
    public GameObject AccelObject;
    public GameObject BrakeObject;

    protected float _accelValue;
    protected float _brakeValue;
    protected bool _accelActive;
    protected bool _brakeActive;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(AccelObject).onPress += (go, state) => _accelActive = state;
        UIEventListener.Get(BrakeObject).onPress += (go, state) => _brakeActive = state;
    }

    public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
    {
        throttleInput = _accelValue;
        brakeInput = _brakeValue;
        handbrakeInput = 0f;
        steerInput = Mathf.Clamp(Input.acceleration.x * 2f * _local.SSensitivity, -1f, 1f);
    }

    protected override void Update()
    {
        base.Update();

        _accelValue = Mathf.MoveTowards(_accelValue, _accelActive ? 1f : 0f, Time.deltaTime * (_accelActive ? 2f : 4f));
        _brakeValue = Mathf.MoveTowards(_brakeValue, _brakeActive ? 1f : 0f, Time.deltaTime * (_brakeActive ? 1.25f : 4f));
    }
}
