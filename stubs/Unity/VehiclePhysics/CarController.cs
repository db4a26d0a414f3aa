// Stand-in for the vehicle physics library's CarController: reads input each physics step, steps the Drivetrain's longitudinal model and moves the body.
using UnityEngine;

public class CarController : MonoBehaviour
{
    /// <summary>Yaw in degrees per metre travelled at full steering lock.</summary>
    public float steerDegreesPerMeter = 5f;
    public float throttle, brake, steerInput, handbrake, clutch;

    protected Drivetrain drivetrain;
    Wheel[] _allWheels = new Wheel[0];
    bool _autoReverse;
    float _brakeHeldTime;

    /// <summary>Starts as the Axles' wheels; callers extend it with a trailer's.</summary>
    public Wheel[] allWheels { get => _allWheels; set => _allWheels = value; }

    protected virtual void Awake()
    {
        drivetrain = GetComponent<Drivetrain>();
        Axles axles = GetComponent<Axles>();
        if (axles) _allWheels = axles.allWheels;
    }

    protected virtual void Start() { }

    protected virtual void Update() { }

    /// <summary>The body moves along its forward by velo and turns with steering in proportion to the
    /// distance travelled; a Rigidbody's velocity is cleared so it does not move the body again.</summary>
    protected virtual void FixedUpdate()
    {
        GetInput(out throttle, out brake, out steerInput, out handbrake, out clutch, out bool startEngine, out int targetGear);
        if (!drivetrain) return;
        float dt = Time.fixedDeltaTime;
        if (drivetrain.automatic && drivetrain.autoReverse)
        {
            // Auto reverse: the brake held half a second at a standstill selects reverse, where the pedals
            // swap; the throttle at a standstill selects first again.
            _brakeHeldTime = drivetrain.velo == 0f && brake > 0f && throttle <= 0f && targetGear >= drivetrain.first ? _brakeHeldTime + dt : 0f;
            if (_brakeHeldTime >= 0.5f) { targetGear = drivetrain.firstReverse; _autoReverse = true; }
            else if (_autoReverse && drivetrain.velo == 0f && throttle > 0f) targetGear = drivetrain.first;
            _autoReverse &= targetGear == drivetrain.firstReverse;
            if (_autoReverse) (throttle, brake) = (brake, Mathf.Max(throttle, 0f));
        }
        drivetrain.Step(throttle, Mathf.Max(brake, handbrake), clutch, startEngine, targetGear, dt);
        float velo = drivetrain.velo;
        transform.Rotate(0f, steerInput * steerDegreesPerMeter * velo * dt, 0f);
        transform.position += transform.forward * (velo * dt);
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb) rb.velocity = Vector3.zero;
    }

    /// <summary>The per-step input hook; the base gives no input and keeps the gear.</summary>
    protected virtual void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
    {
        throttleInput = brakeInput = steerInput = handbrakeInput = clutchInput = 0f;
        startEngineInput = false;
        targetGear = drivetrain ? drivetrain.gear : 0;
    }
}
