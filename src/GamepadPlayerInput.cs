/*
 * PlayerInput variant that reads vehicle controls from gamepad axes and buttons. GetInput turns
 * the raw throttle and brake axes into pedal values from 0 to 1 and applies a dead zone to the
 * steering axis. Update fires the direction and horn actions on button presses and releases.
 */
using UnityEngine;

public class GamepadPlayerInput : PlayerInput
{
    /// <summary>
    /// Each pedal latches true the first time its axis leaves the ±0.1 band; until then that pedal
    /// reports 0 whatever the axis shows.
    /// </summary>
    protected bool _brake = false;
    protected bool _throttle = false;

    public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
    {
        throttleInput = 0f;
        steerInput = 0f;
        brakeInput = 0f;
        handbrakeInput = 0f;

        float axisValue = Input.GetAxisRaw("ThrottleAxis");
        if (Mathf.Abs(axisValue) > 0.1f)
        {
            _throttle = true;
        }
        // Shifts the -1..1 axis to 0..2 and halves it, so -1 gives 0, 0 gives 0.5 and 1 gives 1;
        // Lerp clamps anything outside to 0..1.
        axisValue += 1f;
        throttleInput = _throttle ? Mathf.Lerp(0f, 1f, axisValue / 2f) : 0f;

        axisValue = Input.GetAxisRaw("BrakeAxis");
        if (Mathf.Abs(axisValue) > 0.1f)
        {
            _brake = true;
        }
        axisValue += 1f;
        brakeInput = _brake ? Mathf.Lerp(0f, 1f, axisValue / 2f) : 0f;

        steerInput = Input.GetAxisRaw("SteeringAxis");
        // Steering below 0.2 in magnitude counts as centered.
        if (Mathf.Abs(steerInput) < 0.2f)
            steerInput = 0f;
    }

    public override void BindCallbacks(SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn, SSTools.CallbackArg engine)
    {
        base.BindCallbacks(dirleft, dirright, horn, engine);
    }

    protected override void Update()
    {
        base.Update();

        if (Input.GetButtonDown("DirLeft"))
        {
            _DirLeftAction();
        }
        if (Input.GetButtonDown("DirRight"))
        {
            _DirRightAction();
        }
        // The horn is held: it gets true on press and false on release.
        if (Input.GetButtonDown("Horn"))
        {
            _HornAction(true);
        }
        if (Input.GetButtonUp("Horn"))
        {
            _HornAction(false);
        }
    }
}
