/*
 * Four hold buttons set press flags. Update ramps the steer, throttle and brake values toward
 * their targets at fixed rates per second, and GetInput reports the current values. Handbrake is
 * always 0.
 */
using UnityEngine;

public class ButtonPlayerInput : PlayerInput {
  public GameObject SteerLeftObject;
  public GameObject SteerRightObject;
  public GameObject AccelObject;
  public GameObject BrakeObject;

  protected float _steerValue;
  protected float _accelValue;
  protected float _brakeValue;

  protected bool _steerLeftActive;
  protected bool _steerRightActive;
  protected bool _accelActive;
  protected bool _brakeActive;

  protected override void Start() {
    base.Start();

    UIEventListener.Get(SteerLeftObject).onPress	+= OnSteerLeftPress;
    UIEventListener.Get(SteerRightObject).onPress	+= OnSteerRightPress;
    UIEventListener.Get(AccelObject).onPress		  += OnAccelPress;
    UIEventListener.Get(BrakeObject).onPress		  += OnBrakePress;
  }

  public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) {
    throttleInput = 0f;
    steerInput = 0f;
    brakeInput = 0f;
    handbrakeInput = 0f;

    brakeInput += _brakeValue;
    steerInput += _steerValue;
    throttleInput += _accelValue;
  }

  protected override void Update() {
    base.Update();

    // Left wins when both buttons are held. Steering moves at SSensitivity per second and
    // recentres at twice that: with sensitivity 2, full lock takes 0.5s and recentring takes
    // 0.25s.
    if (_steerLeftActive) {
      _steerValue = Mathf.MoveTowards(_steerValue, -1.0f, Time.deltaTime * _local.SSensitivity);
    } else if (_steerRightActive) {
      _steerValue = Mathf.MoveTowards(_steerValue, 1.0f, Time.deltaTime * _local.SSensitivity);
    } else {
      _steerValue = Mathf.MoveTowards(_steerValue, 0.0f, Time.deltaTime * 2 * _local.SSensitivity);
    }

    // Throttle reaches full in 0.5s; brake below rises at 1.25 per second, reaching full in 0.8s.
    // Both drop at 4 per second.
    if (!_accelActive) {
      _accelValue = Mathf.MoveTowards(_accelValue, 0.0f, Time.deltaTime * 4);
    } else {
      _accelValue = Mathf.MoveTowards(_accelValue, 1.0f, Time.deltaTime * 2);
    }

    if (!_brakeActive) {
      _brakeValue = Mathf.MoveTowards(_brakeValue, 0.0f, Time.deltaTime * 4);
    } else {
      _brakeValue = Mathf.MoveTowards(_brakeValue, 1.0f, Time.deltaTime * 1.25f);
    }
  }

  private void OnSteerLeftPress(GameObject go, bool state) {
    _steerLeftActive = state;
  }

  private void OnSteerRightPress(GameObject go, bool state) {
    _steerRightActive = state;
  }

  private void OnAccelPress(GameObject go, bool state) {
    _accelActive = state;
  }

  private void OnBrakePress(GameObject go, bool state) {
    _brakeActive = state;
  }

  public override void Show(bool show) {
    base.Show(show);

    // Clears press flags and ramped values left from before, so the controls reappear neutral.
    if (show) {
      _accelValue = 0;
      _accelActive = false;
      _brakeValue = 0;
      _brakeActive = false;
      _steerLeftActive = false;
      _steerRightActive = false;
      _steerValue = 0;
    }
  }
}
