/*
 * Turns two sliders into throttle, brake and steering. Each slider maps 0..1 onto -1..1 with a
 * dead zone, and eases back to centre once released.
 */
using UnityEngine;

public class AxisPlayerInput : PlayerInput {
  public UISlider Steering;
  public UISlider Accelerator;
  public GameObject SteerObject;
  public GameObject AccelObject;

  protected bool _steeringActive;
  protected bool _accelActive;

  protected override void Start() {
    base.Start();

    UIEventListener.Get(SteerObject).onPress += OnSteerPress;
    UIEventListener.Get(AccelObject).onPress += OnAccelPress;
  }

  public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) {
    throttleInput = 0f;
    steerInput = 0f;
    brakeInput = 0f;
    handbrakeInput = 0f;

    // For example, slider 0.75 gives 0.5, while 0.52 gives 0.04, which the dead zone turns into 0.
    float s = Mathf.Lerp(-1f, 1f, Steering.value);
    float a = Mathf.Lerp(-1f, 1f, Accelerator.value);
    if (Mathf.Abs(s) < 0.1f) {
      s = 0f;
    }
    if (Mathf.Abs(a) < 0.1f) {
      a = 0f;
    }

    // brakeInput - Ranges from 0 (no break) to 1 (max brake)
    // steerInput - Ranges from -1 (full left) to 1 (full right)
    // handbrakeInput - Ranges from 0 (off) to 1 (on)
    throttleInput += a;
    if (a < 0) {
      brakeInput += -a;
    }

    steerInput += s;
  }

  protected override void Update() {
    base.Update();

    if (!_steeringActive) {
      // Returns at 2 slider units per second, so going from 1 back to 0.5 takes 0.25s; the
      // accelerator returns at 4, taking 0.125s.
      Steering.value = Mathf.MoveTowards(Steering.value, 0.5f, Time.deltaTime * 2f);
    }

    if (!_accelActive) {
      Accelerator.value = Mathf.MoveTowards(Accelerator.value, 0.5f, Time.deltaTime * 4f);
    }
  }

  protected override void OnDisable() {
    base.OnDisable();
  }

  protected override void OnEnable() {
    base.OnEnable();
  }

  private void OnSteerPress(GameObject go, bool state) {
    _steeringActive = state;
  }

  private void OnAccelPress(GameObject go, bool state) {
    _accelActive = state;
  }
}
