/*
 * Adds player-facing behaviour on top of the car controller. Each physics step it reads the
 * player's input and rewrites throttle, gear and engine-start requests for cruise control, the
 * start-stop button and reverse/forward shifting before handing them to the base class.
 * `Initialize` must run before physics updates, because it sets `_input`, which `FixedUpdate` and
 * `GetInput` use without a null check. `SetCamera` switches which of three camera scripts on the
 * main camera is enabled and stored in `MainCamera`, and toggles interior, exterior and shadow
 * objects to match. The class also merges cargo wheels into the wheel list, saves and restores the
 * transform, exposes the fuel tank, and applies paint, wheel and accessory settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VehicleInputManager : CarController {

    public GameObject[] Headlamps;
    public Renderer[] ShadowCasters;
    public Transform[] DrivingCameras;
    public GameObject[] InteriorObjects;
    public GameObject[] ExteriorObjects;
    public VehicleDashboard Dashboard;
    public AudioSource HornAudio;
    public ParticleSystem[] Exhausts;
    public GameObject AccessoryRoot;

    /// <summary>
    /// Assigned only by `Initialize`; it supplies raw input and drives the HUD's gear, turn-signal
    /// and engine prompts.
    /// </summary>
    protected PlayerInput _input;
    protected Transform _transf;
    /// <summary>
    /// Starts as the smooth-follow script found in `Awake`. `SetCamera` replaces it with whichever
    /// camera script it enables, and leaves it unchanged for a frozen, non-top view.
    /// </summary>
    protected MonoBehaviour MainCamera;
    /// <summary>
    /// Position at the last counted physics step. The distance traveled grows by the gap between
    /// this and the current position.
    /// </summary>
    protected Vector3 _prevPos;
    protected CTSGameManager _gm;
    protected TrafficWaypoint _currentWaypoint;
    /// <summary>
    /// Pending gear request, where -1 means none. `PerformGearboxAction` sets it, and `GetInput`
    /// consumes it on the next call and resets it to -1.
    /// </summary>
    protected int _gear = -1;
    protected IWManager _iw;
    protected UISprite _fuelui;
    protected UILabel _speedui;
    protected AccessoryProperties[] _accessories;

    /// <summary>
    /// Raw sum of world-space movement. `TravelDistance` scales it on read.
    /// </summary>
    protected float _travelDistance;
    protected FuelTank _fuelTank;
    protected Rain _rain;
    protected Axles _axles;
    protected CargoBase _cargo;
    /// <summary>
    /// Index into `DrivingCameras` of the active view.
    /// </summary>
    protected int _cam;
    /// <summary>
    /// The first headlamp flare removed for the top camera. `SetCamera` puts it back on active
    /// lamps when switching views.
    /// </summary>
    private Flare _flare;
    /// <summary>
    /// Index into `Headlamps` of the lamp lit when the lights come on.
    /// </summary>
    protected int _beam;

    /// <summary>
    /// Friction restored when the start-stop button is released. It starts at 0.25 and is replaced
    /// with the drivetrain's current value whenever the engine is killed.
    /// </summary>
    private float _engfrictionfactor = 0.25f;
    /// <summary>
    /// Cruise target in drivetrain velocity units; 0 means cruise is off.
    /// </summary>
    private float _cruiseVelo;
    private SSTools.CallbackArg _cruiseStatusCallback;
    /// <summary>
    /// Throttle computed in `FixedUpdate` and substituted for the player's throttle in `GetInput`
    /// while cruising.
    /// </summary>
    private float _cruiseThrottle;
    /// <summary>
    /// True when the current start-stop press is cranking a stopped engine, false when it is
    /// killing a running one.
    /// </summary>
    private bool _starting;
    /// <summary>
    /// Whether the start-stop button is held, as reported by the input callback.
    /// </summary>
    private bool _startstop;

    /// <summary>
    /// Produces the "pos" and "rot" arrays that `DeserializeState` reads back. An empty dictionary
    /// leaves the transform untouched on restore.
    /// </summary>
    public virtual IDictionary SerializeState()
    {
        Dictionary<string, object> items = new Dictionary<string, object>();

        // dont serialize or save this state if the vehicle state is offscreen (-1000)
        if (_transf.position.y < -100) return items;

        // Each coordinate keeps two decimals.
        items.Add("pos", new float[] { (float)System.Math.Round(_transf.position.x, 2), (float)System.Math.Round(_transf.position.y, 2), (float)System.Math.Round(_transf.position.z, 2) });
        // So does each angle.
        items.Add("rot", new float[] { (float)System.Math.Round(_transf.eulerAngles.x, 2), (float)System.Math.Round(_transf.eulerAngles.y, 2), (float)System.Math.Round(_transf.eulerAngles.z, 2) });

        return items;
    }

    /// <summary>
    /// Restores position and rotation. "pos" and "rot" must each be an `IList` of at least three
    /// numbers readable by `SSTools.ToFloat`.
    /// </summary>
    public virtual void DeserializeState(IDictionary d)
    {
        if (d == null) return;

        if (d.Contains("pos"))
        {
            IList pos = d["pos"] as IList;
            // A saved height below -100 marks an offscreen vehicle. The caller's dictionary loses
            // its "trailer" entry, and neither position nor rotation is applied.
            if (SSTools.ToFloat(pos[1]) < -100)
            {
                d.Remove("trailer");
                return;
            }
            _transf.position = new Vector3(SSTools.ToFloat(pos[0]), SSTools.ToFloat(pos[1]), SSTools.ToFloat(pos[2]));
        }

        if (d.Contains("rot"))
        {
            IList rot = d["rot"] as IList;
            _transf.eulerAngles = new Vector3(SSTools.ToFloat(rot[0]), SSTools.ToFloat(rot[1]), SSTools.ToFloat(rot[2]));
        }
    }

    public virtual Bounds GetBounds()
    {
        return SSTools.CalculateBounds(this.gameObject);
    }

    /// <summary>
    /// Each rain method does nothing when `Awake` found no `Rain` component among the children.
    /// `StartRain` passes along whether the active view is first-person.
    /// </summary>
    public void StartRain(bool rain)
    {
        if (!_rain) return;
        _rain.SetRaining(rain, IsFirstPersonCamera());
    }

    public void PauseRain()
    {
        if (!_rain) return;
        _rain.Pause();
    }

    public void ResumeRain()
    {
        if (!_rain) return;
        _rain.Resume();
    }

    /// <summary>
    /// Returns 0 without a rain system, otherwise the value from `SwitchWipers`.
    /// </summary>
    public int OnWipers()
    {
        if (!_rain) return 0;
        return _rain.SwitchWipers();
    }

    public bool IsRainSystemAvailable()
    {
        return _rain != null;
    }

    public int TravelDistance
    {
        get
        {
            // Scales by 6000/108, about 55.6; for example, 108 raw units read as 6000. The setter
            // stores the value unscaled, so setting 108 and reading back gives 6000.
            return Mathf.RoundToInt(_travelDistance * 6000f / 108f);
        }
        set
        {
            _travelDistance = value;
        }
    }

    /// <summary>
    /// Call after moving the vehicle by other means, so the jump is not added to the traveled
    /// distance on the next physics step.
    /// </summary>
    public void ResetDistancePosition()
    {
        _prevPos = _transf.position;
    }

    public TrafficWaypoint Waypoint
    {
        get { return _currentWaypoint; }
        set { _currentWaypoint = value; }
    }

    public Drivetrain Drivetrain { get { return drivetrain; } }
    public MonoBehaviour CameraScript { get { return MainCamera; } }

    /// <summary>
    /// Drivetrain velocity, or 0 when no drivetrain is assigned.
    /// </summary>
    public float Velocity { get { if (drivetrain) return drivetrain.velo; else return 0f; } }

    public AccessoryProperties[] Accessories
    {
        get
        {
            if (AccessoryRoot)
            {
                // Scans the root once, including inactive children, and scans again while the
                // cached array is empty. Without a root it falls back to an empty array.
                if (_accessories == null || _accessories.Length == 0)
                    _accessories = AccessoryRoot.GetComponentsInChildren<AccessoryProperties>(true);
            }
            else if (_accessories == null)
                _accessories = new AccessoryProperties[0];

            return _accessories;
        }
    }


    #region UNITY

    /// <summary>
    /// `base.Awake` runs first so the inherited setup exists before caching. `MainCamera` stays
    /// null when the game manager is not a `CTSGameManager`, and `Initialize` later calls
    /// `GetComponent` on it without a check.
    /// </summary>
    override protected void Awake()
    {
        base.Awake();

        _transf = transform;
        _gm = GameManager.Instance() as CTSGameManager;
        if (_gm) MainCamera = _gm.MainCamera.GetComponent<CameraSmoothFollow>();

        // Find the optional rain system
        _rain = GetComponentInChildren<Rain>();
        _axles = GetComponent<Axles>();
    }

    /// <summary>
    /// The fuel tank is the drivetrain's first tank, if any.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Find the tank, if any
        if (drivetrain.fuelTanks.Length > 0)
            _fuelTank = drivetrain.fuelTanks[0];

        // HUD widgets are bound only when the menu helper exists. `Update` writes to `_fuelui`
        // whenever a fuel tank exists, so a tank requires the helper.
        if (GameMenuHelper.Instance)
        {
            _fuelui = GameMenuHelper.Instance.Fuel;
            _fuelui.transform.parent.gameObject.SetActive(_fuelTank != null); // hide fuel gauge if no fueltank

            _speedui = GameMenuHelper.Instance.Speed;
        }

        // These shadow projection renderers never receive shadows themselves.
        foreach (Renderer r in ShadowCasters)
            r.receiveShadows = false;

        // Seeds the previous position so the first physics step does not count the distance from
        // wherever `_prevPos` defaulted.
        _prevPos = _transf.position;
    }

    protected override void Update()
    {
        base.Update(); // update wheels

        if (Exhausts != null)
        {
            foreach (ParticleSystem ex in Exhausts)
            {
                // With no tank, fuel never runs out and the exhaust always follows the engine; an
                // empty tank stops emission.
                if (_fuelTank == null || _fuelTank.currentFuel > 0f)
                {
                    // At 2000 rpm this gives 24 particles per second and a start speed of 1. The
                    // colour goes from white at zero throttle to black at full throttle.
                    ex.emissionRate = drivetrain.rpm * 0.012f;
                    ex.startSpeed = drivetrain.rpm * 0.0005f;
                    ex.startColor = Color.Lerp(Color.white, Color.black, throttle);
                }
                else
                {
                    ex.emissionRate = 0f;
                }
            }
        }

        if (_fuelTank != null)
        {
            // For example, 30 of 100 units gives 0.3, shown yellow. The bands are: 0.5 and up dark
            // green, 0.3 yellow, 0.15 orange, below that red.
            _fuelui.fillAmount = _fuelTank.currentFuel / _fuelTank.tankCapacity;

            if (_fuelui.fillAmount >= 0.5f) _fuelui.color = SSTools.darkgreen;            
            else if (_fuelui.fillAmount >= 0.3f) _fuelui.color = Color.yellow;
            else  if (_fuelui.fillAmount >= 0.15f) _fuelui.color = SSTools.orange;
            else _fuelui.color = Color.red;
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate(); // update vehicle physics

        if (_speedui != null)
        {
            // Shows the drivetrain's km/h figure rounded to a whole number.
            _speedui.text = Mathf.RoundToInt(drivetrain.FakeVeloKmh).ToString();
        }
        
        // cruise control
        if (_cruiseVelo > 0f)
        {
            // Below 3 velocity units cruise switches off and the step ends early. This skips
            // distance tracking, traction and the engine prompt. Because `_prevPos` is left
            // unchanged, the next step's distance covers both steps.
            if (drivetrain.velo < 3f)
            {
                _cruiseVelo = 0f;
                if (_cruiseStatusCallback != null) _cruiseStatusCallback(false);
                return;
            }
            else
            {
                // `Mathf.Lerp` clamps its factor. At the target speed the throttle is 0.1, 2 units
                // under gives 0.55, and 4 or more under gives 1. Above the target it stays at 0.1.
                float err = _cruiseVelo - drivetrain.velo;
                _cruiseThrottle = Mathf.Lerp(0.1f, 1f, err / 4);
            }
        }
        
        // track our distance traveled
        _travelDistance += (_transf.position - _prevPos).magnitude;
        _prevPos = _transf.position;

        // update dynamic traction
        if (drivetrain.FakeVeloKmh > 30f)
        {
			// update dynamic traction
            float maxsl = 0f;
            // Above 30 km/h, the largest absolute lateral slip of the vehicle's own axle wheels is
            // clamped to 1 and halved, then set on every such wheel. For example, at 80 km/h
            // `gripVelo` becomes 0.05. Below 30 km/h both fields keep their last values.
            foreach (Wheel w in _axles.allWheels)
            {
                float f = Mathf.Abs(w.lateralSlip);
                if (f > maxsl)
                    maxsl = f;
            }
            foreach (Wheel w in _axles.allWheels)
            {
                w.gripSlip = Mathf.Clamp01(maxsl) * 0.5f;
                w.gripVelo = (drivetrain.FakeVeloKmh - 30f) * 0.001f;
            }			
        }
		
		// offer engine start when not running
        if (drivetrain.rpm < drivetrain.minRPM)
        {
            // A stalled engine gets the start prompt. Otherwise the stop prompt receives true only
            // below 2 km/h.
            _input.ShowEngineStart(true);
        }
        else
        {
            _input.ShowEngineStop(drivetrain.FakeVeloKmh < 2);
        }
    }

    public virtual CargoBase Cargo { get { return _cargo; } }

    /// <summary>
    /// Stores the cargo. When it has a `Rigidbody`, the drivetrain mass becomes truck plus cargo,
    /// and any cargo axles are appended to `allWheels`; for example, 6 truck and 4 trailer wheels
    /// make 10. Detach before attaching again, since the current `allWheels` is the base of the
    /// merged array.
    /// </summary>
    public virtual void AttachCargo(CargoBase cb)
    {
        _cargo = cb;
        if (_cargo.GetComponent<Rigidbody>() != null)
        {
            drivetrain.totalMass = GetComponent<Rigidbody>().mass + _cargo.GetComponent<Rigidbody>().mass;
            // and extend the traction axis to include the trailers wheels
            Axles a = _cargo.GetComponent<Axles>();
            if (a != null)
            {
                Wheel[] truckWheels = this.allWheels;
                Wheel[] trailerWheels = a.allWheels;
                Wheel[] combinedWheels = new Wheel[truckWheels.Length + trailerWheels.Length];
                truckWheels.CopyTo(combinedWheels, 0);
                trailerWheels.CopyTo(combinedWheels, truckWheels.Length);
                allWheels = combinedWheels;
            }
        }
    }

    /// <summary>
    /// Returns the previous cargo, which may be null. Mass goes back to the vehicle's own
    /// rigidbody, and the wheel list is rebuilt from the vehicle's own `Axles`, dropping merged
    /// trailer wheels.
    /// </summary>
    public virtual CargoBase DetachCargo()
    {
        CargoBase cb = _cargo;
        _cargo = null;
        drivetrain.totalMass = GetComponent<Rigidbody>().mass;

        Axles a = this.GetComponent<Axles>();
        if (a != null)
        {
            this.allWheels = a.allWheels;
        }

        return cb;
    }


    /// <summary>
    /// Fills the base controller's inputs from the player. A pending gear request is applied,
    /// except that switching between reverse and a forward gear above 1 velocity unit sets
    /// `grindGears` and holds the current gear. For example, reversing at 2 units with first
    /// requested stays in reverse; at 0.5 units the shift goes through.
    /// </summary>
    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
    {
        _input.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput);

        // turn taget gear update on demand
        if (_gear >= 0)
        { 
			// corner case: we are in rev and player shifts to first --AND-- we are moving forward, 
			// then don't crunch
			if (drivetrain.gear == drivetrain.firstReverse)
			{
                if (_gear >= drivetrain.first && drivetrain.velo > 1f) // in tolerance
				{
					drivetrain.grindGears = true;
					targetGear = drivetrain.gear;
				}
                else
                    targetGear = _gear;
			}
			else if (drivetrain.gear >= drivetrain.first)
			{
				if (_gear == drivetrain.firstReverse && drivetrain.velo > 1f) // in tolerance
				{
					drivetrain.grindGears = true;
					targetGear = drivetrain.gear;
				}
                else
                    targetGear = _gear;
			}
			else
			{
                targetGear = _gear;
			}

            // The request is consumed after one evaluation, so a blocked shift is not retried.
            _gear = -1;
        }
        else
        {
            targetGear = drivetrain.gear;
        }

        // The HUD gear is synced only once the drivetrain actually sits in the target gear and the
        // display differs.
        if (drivetrain.gear == targetGear && _input.Gear != drivetrain.gear)
        {
            _input.SetGear(drivetrain.gear);

            if (drivetrain.gear == drivetrain.firstReverse)
            {
                // In reverse the smooth-follow camera locks when orbited; in any other gear it
                // unlocks. The cast yields null when another camera script is active.
                var cam = CameraScript as CameraSmoothFollow;
                if (cam)
                    cam.LockWhenOrbited = true;
            }
            else
            {
                var cam = CameraScript as CameraSmoothFollow;
                if (cam)
                    cam.LockWhenOrbited = false;                
            }
		}

        // input modifications
        if (_cruiseVelo > 0f)
        {
            // Braking above 0.2 lowers the target by 4 units per second, so braking for 1 s takes
            // 20 to 16. Below 5 units cruise turns off. Throttle above 0.9 raises the target by 1
            // unit per second.
            if (brakeInput > 0.2f)
            {
                _cruiseVelo -= 4f * Time.deltaTime;
                if (_cruiseVelo < 5f)
                {
                    _cruiseVelo = 0f;
                    if (_cruiseStatusCallback != null) _cruiseStatusCallback(false);
                }
            }
            else if (throttleInput > 0.9f)
            {
                _cruiseVelo += Time.deltaTime;
            }
            // The player's throttle is replaced by the value computed in the last physics step.
            throttleInput = _cruiseThrottle;
        }

        // start-stop toggle button
        startEngineInput = false;
        // While the button is held, a crank press requests a start until rpm reaches `minRPM`. A
        // kill press zeroes the throttle below 5 km/h.
        if (_startstop)
        {
            if (_starting)
            {
                if (drivetrain.rpm < drivetrain.minRPM)
                    startEngineInput = true;
            }
            else if (drivetrain.FakeVeloKmh < 5f)
            {
                throttleInput = 0f;
            }
        }

        // The clutch is never applied from player input.
        clutchInput = 0f;
    }

    /// <summary>
    /// `_input` is set first because later steps and the physics callbacks use it. A camera index
    /// past the end of `DrivingCameras` falls back to 0.
    /// </summary>
    public virtual void Initialize(VehicleProperties vp, PlayerInput input, int Cam, int gearbox)
    {
        _input = input;

        // enable steeringwheel script
        SteeringWheel sw = GetComponentInChildren<SteeringWheel>();
        if (sw != null) sw.carController = this;

        // turnsignals
        TurnSignals ts = GetComponent<TurnSignals>();
        if (ts)
        {
            ts.SetSignalsCallback(new SSTools.CallbackArg(OnTurnSignals));
        }

        // setup camera(s)
        CameraFreeView free = MainCamera.GetComponent<CameraFreeView>();
        if (free != null) free.Controller = this;
        // Clamps the camera index before `SetCamera` uses it as an array index.
        if (Cam >= DrivingCameras.Length) Cam = 0;
        _cam = SetCamera(Cam);

        Drivetrain dt = GetComponent<Drivetrain>();
        SetProperties(vp);

        // make sure the shifter gearbox is not selectable for this vehicle
        if (vp.ID == 20 && gearbox > (int)GearboxType.eManual) gearbox = (int)GearboxType.eManual;

        // Gearbox values are compared by their numeric order in `GearboxType`. Past `eAutomatic`,
        // auto-reverse is off; past `eManual`, the shifter is on and automatic is off.
        if (gearbox > (int)GearboxType.eAutomatic)
            dt.autoReverse = false;

        if (gearbox > (int)GearboxType.eManual)
            dt.shifter = true;

        if (gearbox > (int)GearboxType.eManual)
            dt.automatic = false;

        // make sure we don't crunch gears on start
        dt.gear = dt.first;

        _input.SetGearbox(gearbox, dt);
        _input.SetGear(dt.gear);

        // callbacks
        if (input.GearboxAction == null)
            input.GearboxAction = new SSTools.CallbackArg(PerformGearboxAction);
        // A gearbox handler already on the input is kept. The remaining four callbacks are bound
        // on every call.
        _input.BindCallbacks(new SSTools.Callback(PerformDirLeftAction), new SSTools.Callback(PerformDirRightAction), new SSTools.CallbackArg(PerformHornAction), new SSTools.CallbackArg(PerformEngineStartStopAction));


        _iw = IWManager.Instance;
        // Each `Initialize` call adds another route handler.
        _iw.OnTargetReached += new SSTools.CallbackArg(OnIWTargetReached);

        // start moving
        GetComponent<Rigidbody>().velocity = _transf.forward * 1f;

        // A 1 unit/s forward push is set on the rigidbody before the engine starts.
        dt.StartEngine();
    }

    /// <summary>
    /// Applies the active engine, wheel and paint choices from the vehicle properties.
    /// </summary>
    public void SetProperties(VehicleProperties vp)
    {
        EngineProperties ep = vp.GetEngine(vp.ActiveEngine);
        WheelProperties wp = vp.GetWheel(vp.ActiveWheel);
        PaintProperties pp = vp.GetPaint();


        // Engine Drivetrain properties
        Drivetrain dt = GetComponent<Drivetrain>();

        dt.shiftTime = ep.ShiftTime;

        // Copy the torque curve - torque curves are 'shared', and modifications affect all
        // instances of the same engine - make a copy of the original - if we do reset
        // the whole engine curve we could end up pushing to all instances of the same engine
        dt.SetTorqueCurve(ep.TorqueCurve, true); // public, but not updated unless we call set

        // Other drive train values
        dt.fuelConsumptionAtConstantSpeed = ep.FuelConsumption;

        // Update constant values
        dt.CalcValues(1f, true); // boost = 1

        // The gear array is reallocated only when the count differs, then the engine's ratios are
        // copied into it.
        if (dt.gearRatios.Length != ep.Gears.Length)
            dt.gearRatios = new float[ep.Gears.Length];
        ep.Gears.CopyTo(dt.gearRatios, 0);

        dt.finalDriveRatio = ep.FinalDrive;

        FuelTank ft = GetComponent<FuelTank>();
        // Capacity comes from the engine; the current level comes from the vehicle properties.
        if (ft)
        {
            ft.tankCapacity = ep.Tank;
            ft.currentFuel = vp.Fuel;
        }

        // Change some visuals
        SetPaint(pp);
        SetWheels(wp);
        SetAccessories(vp.Accessories);
    }

    /// <summary>
    /// Expects `object[] { bool, int }`. True means the int is an exact gear index. False means the
    /// int is a direction: up goes to first only from reverse or neutral, and down goes to reverse
    /// only from a forward gear or neutral. For example, third gear with up makes no request.
    /// </summary>
    protected void PerformGearboxAction(object args)
    {
        object[] arr = args as object[];

        if ((bool)arr[0])
        {
            _gear = (int)arr[1];
        }
        else
        {
            // Auto mode gearshifts
            int dir = (int)arr[1];
            if (dir > 0)
            {
                // gear up
                if (drivetrain.gear == drivetrain.firstReverse || drivetrain.gear == drivetrain.neutral)
                    _gear = drivetrain.first;
            }
            else
            {
                // gear down
                if (drivetrain.gear >= drivetrain.first || drivetrain.gear == drivetrain.neutral)
                    _gear = drivetrain.firstReverse;
            }
        }

    }

    private void OnIWTargetReached(object arg)
    {
        object[] arr = arg as object[];
        IWDestination dest = arr[0] as IWDestination;
        IWManager.IWRouteData data = arr[1] as IWManager.IWRouteData;
        int currentTarget = (int)arr[2];
        int count = (int)arr[3];
        Debug.Log("OnIWTargetReached: " + currentTarget.ToString() + ", " + count.ToString());
        // Advances to the next route target or clears the route after the last. With a count of 3,
        // reaching index 2 clears it.
        if (currentTarget + 1 < count)
        {
            _iw.SetRouteTarget(currentTarget + 1);
        }
        else
        {
            _iw.ClearRoute();
        }
    }

    /// <summary>
    /// Forwards the three turn-signal flags to the input display.
    /// </summary>
    private void OnTurnSignals(object args)
    {
        object[] arr = args as object[];
        _input.SetDirLights((bool)arr[0], (bool)arr[1], (bool)arr[2]);
    }

    /// <summary>
    /// The horn loops while pressed and stops on release; nothing happens without a horn source.
    /// </summary>
    private void PerformHornAction(object args)
    {
        bool b = (bool)args;
        if (HornAudio)
        {
            if (b)
            {
                HornAudio.loop = true;
                HornAudio.Play();
            }
            else
            {
                HornAudio.Stop();
            }
        }
    }

    /// <summary>
    /// Left toggles the left lamps and forces the right off; the right handler mirrors this.
    /// </summary>
    private void PerformDirLeftAction()
    {
        TurnSignals ts = GetComponent<TurnSignals>();
        if (ts)
        {
            ts.SetDirLights(!ts.Left, false);
        }
    }

    private void PerformDirRightAction()
    {
        TurnSignals ts = GetComponent<TurnSignals>();
        if (ts)
        {
            ts.SetDirLights(false, !ts.Right);
        }
    }

    /// <summary>
    /// Adds `f` directly to the tank level; without a tank nothing happens.
    /// </summary>
    public void AddFuel(float f)
    {
        if (_fuelTank != null)
            _fuelTank.currentFuel = _fuelTank.currentFuel + f;
    }

    public float GetFuelLevel()
    {
        if (_fuelTank != null)
            return _fuelTank.currentFuel;
        return 0f;
    }

    /// <summary>
    /// Both methods work on the tank's consumed counter and treat a missing tank as zero.
    /// </summary>
    public float GetFuelConsumed()
    {
        if (_fuelTank != null)
            return _fuelTank.FuelConsumed;
        return 0f;
    }

    public void ResetFuelConsumed()
    {
        if (_fuelTank != null)
            _fuelTank.FuelConsumed = 0f;
    }

    public int ActiveCamera { get { return _cam; } }

    // Camera Selection - we support a first person view
    public virtual int ChangeCamera()
    {
        // With one camera or none, returns 0 and leaves `_cam` alone. Otherwise it wraps, so 3
        // cameras at index 2 go to 0. Rain is told the new view's location.
        if (DrivingCameras.Length <= 1) return 0;

        _cam = (_cam + 1) % DrivingCameras.Length;
        SetCamera(_cam);
        
        if (_rain)
            _rain.SetCameraLocation(IsFirstPersonCamera());

        return _cam;
    }

    public virtual int GetMaxCameras()
    {
        return DrivingCameras.Length;
    }

    /// <summary>
    /// Only the "FirstPersonCamera" tag counts here, though `SetCamera` also shows interior objects
    /// for "FirstPersonObjects".
    /// </summary>
    public virtual bool IsFirstPersonCamera()
    {
        return (DrivingCameras[_cam].tag == "FirstPersonCamera");
    }

    public virtual int GetActiveCamera()
    {
        return _cam;
    }

    /// <summary>
    /// Chooses by the tag of `DrivingCameras[Cam]`. First-person uses free view parented to the
    /// vehicle. Follow uses smooth follow, unparented. Any other tag freezes the camera at that
    /// transform's pose, parented to the vehicle, and a top tag additionally enables top follow.
    /// Returns `Cam` unchanged.
    /// </summary>
    public int SetCamera(int Cam)
    {
        CameraSmoothFollow sf = MainCamera.GetComponent<CameraSmoothFollow>();
        CameraFreeView free = MainCamera.GetComponent<CameraFreeView>();
        CameraTopFollow tf = MainCamera.GetComponent<CameraTopFollow>();

        // "FirstPersonObjects" shows the interior without switching to the free-view camera.
        bool fp_objects = (DrivingCameras[Cam].tag == "FirstPersonObjects");
        bool fp = (DrivingCameras[Cam].tag == "FirstPersonCamera");
        bool smooth = (!fp && DrivingCameras[Cam].tag == "FollowCamera");

        ActivateFirstPersonObjects(fp || fp_objects);

        // restore the headlamp flares removed for the top camera
        foreach (GameObject headlamp in Headlamps)
        {
            // Every switch reapplies the saved flare to the lit headlamps.
            if (headlamp.activeSelf && _flare)
                headlamp.GetComponent<Light>().flare = _flare;
        }

        if (fp)
        {
            MainCamera = free;
            MainCamera.transform.parent = _transf;

            free.Target = DrivingCameras[Cam];
            
            free.enabled = true;
            sf.enabled = false;
            tf.enabled = false;

            free.Reset();

            return Cam;
        }
        else if (smooth)
        {
            // Smooth follow camera takes control
            sf.enabled = true;
            free.enabled = false;
            tf.enabled = false;

            MainCamera = sf;
            MainCamera.transform.parent = null;

            // Initialize script with correct starting location and angle
            CameraSettings settings = DrivingCameras[Cam].GetComponent<CameraSettings>();
            sf.Target = _transf;
            // Distance and height come from the camera's local offset; for example, (0, 2.5, -6)
            // gives distance 6 and height 2.5.
            sf.Distance = System.Math.Abs(DrivingCameras[Cam].localPosition.z);
            sf.Height = System.Math.Abs(DrivingCameras[Cam].localPosition.y);
            if (settings != null)
            {
                sf.TargetHeightRatio = settings.HeightRatio;
            }
            else
            {
                sf.TargetHeightRatio = 0.5f;
            }
            sf.Reset();
            
            return Cam;
        }
        else // Freeze
        {
            // In the frozen view `MainCamera` keeps its previous script unless the top camera
            // takes over below.
            sf.enabled = false;
            free.enabled = false;

            MainCamera.transform.position = DrivingCameras[Cam].position;
            MainCamera.transform.rotation = DrivingCameras[Cam].rotation;
            MainCamera.transform.parent = _transf;
        }


        if (DrivingCameras[Cam].tag == "TopCamera")
        {
            tf.enabled = true;

            // Work around for a Unity render bug when flares are visible and the triangle count limit passed
            // Disable the flare for top camera rendering when the lights are on.
            foreach (GameObject headlamp in Headlamps)
            {
                if (headlamp.activeSelf)
                {
                    // Only the first flare found is saved, and it is restored to every lit lamp.
                    if (_flare == null)
                        _flare = headlamp.GetComponent<Light>().flare;
                    headlamp.GetComponent<Light>().flare = null;
                }
            }

            // Initialize to new start angle
            tf.Reset();
            MainCamera = tf;
        }
        else
        {
            tf.enabled = false;
        }

        return Cam;
    }

    /// <summary>
    /// The interior shows and the exterior hides when active.
    /// </summary>
    protected void ActivateFirstPersonObjects(bool active)
    {
        // Handle interior/Exterior visible objects
        foreach (GameObject go in InteriorObjects)
        {
            go.SetActive(active);
        }

        foreach (GameObject go in ExteriorObjects)
        {
            go.SetActive(!active);
        }

        if (Dashboard)
        {
            Dashboard.ShowNeedles(active);
        }

        foreach (Renderer r in ShadowCasters)
        {
            // Turn on/off the parents shadow receiving
            Renderer rend = r.transform.parent.GetComponent<Renderer>();
            // Requires each shadow caster's parent to have a `Renderer`.
            rend.receiveShadows = !active;

            // Turn on/off the shadow projection renderer
            r.enabled = !active;
        }
    }

    #endregion

    #region TRIGGERS

    /// <summary>
    /// Accepting a waypoint makes it current.
    /// </summary>
    protected bool CheckValidWaypoint(TrafficWaypoint tw)
    {
        if (tw == null) return false; // not a waypoint
        if (tw == _currentWaypoint) return false; // already crossed it

        float ang = Vector3.Angle(_transf.forward, tw.Transf.forward);
        // For example, a 120-degree difference from the waypoint's forward is rejected, and the
        // current waypoint is kept.
        if (ang >= 90f) return false; // crossed from behind

        _currentWaypoint = tw; // default

        return true;
    }

    /// <summary>
    /// The only effect of a trigger is the waypoint update inside `CheckValidWaypoint`.
    /// </summary>
    private void OnTriggerEnter(Collider col)
    {
        TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();

        if (!CheckValidWaypoint(tw))
            return;
    }

    #endregion

    /// <summary>
    /// Shifts the vehicle and resets only a smooth-follow camera. `_prevPos` is not shifted, so the
    /// jump counts as distance unless `ResetDistancePosition` follows.
    /// </summary>
    public virtual void OnMapShift(Vector3 shift)
    {
        _transf.position += shift;

        CameraSmoothFollow cam = MainCamera as CameraSmoothFollow;
        if (cam) cam.Reset();
    }


    /// <summary>
    /// Does not reset `_prevPos`, so the move is added to the traveled distance on the next physics
    /// step.
    /// </summary>
    public virtual void ResetVehiclePosition(Transform location)
    {
        _transf.position = location.position;
        _transf.rotation = location.rotation;
    }

    #region HEADLIGHTS

    public bool ChangeHeadlights()
    {
        // Toggle lamps on/off
        bool lightsOn = false;
        // Lamp `i` is lit only if it was off and is the current beam. For example, with `_beam` 1
        // and all lamps off, lamp 1 lights and true is returned; calling again turns all off and
        // returns false.
        for (int i = 0; i < Headlamps.Length; i++)
        {
            // Set current beam to active if lights are going on
            // Turn off all other beams            
            Headlamps[i].SetActive(!Headlamps[i].activeSelf && i == _beam);
            lightsOn = lightsOn || Headlamps[i].activeSelf;
        }

        return lightsOn;
    }

    public int ChangeBeam()
    {
        // turn off the current beam
        Headlamps[_beam].SetActive(false);

        // Wraps around, so with 2 lamps, beam 1 goes to 0. The new beam is lit even if the lights
        // were off.
        _beam = (_beam + 1) % Headlamps.Length;

        // turn on the new beam
        Headlamps[_beam].SetActive(true);

        // return new beam
        return _beam;
    }

    #endregion

    public void SetCruiseControl(SSTools.CallbackArg stateCallback)
    {
        if (_cruiseVelo == 0f)
        {
            // Engages only above 5 velocity units, holding the current speed, and stores the
            // callback only then. Disengaging uses the stored callback and clears the cruise
            // throttle.
            if (drivetrain.velo > 5f)
            {
                _cruiseStatusCallback = stateCallback;
                _cruiseVelo = drivetrain.velo;
                if (_cruiseStatusCallback != null) _cruiseStatusCallback(true);
            }
        }
        else
        {
            _cruiseVelo = 0f;
            _cruiseThrottle = 0f;
            if (_cruiseStatusCallback != null) _cruiseStatusCallback(false);
        }
    }

    private void PerformEngineStartStopAction(object args)
    {
        _startstop = (bool)args;

        Debug.Log(_startstop);

        // On press, a stalled engine gets ignition with the saved friction and is cranked by
        // `GetInput`. A running engine loses ignition, and its friction is saved and raised to 10.
        if (_startstop)
        {
            // check if engine is running
            if (drivetrain.rpm < drivetrain.minRPM)
            {
                _starting = true;

                // increase friction, otherwise this process will go on forever.
                drivetrain.engineFrictionFactor = _engfrictionfactor;
                drivetrain.ignition = true;
            }
            else
            {
                _starting = false;

                // electrically kill the engine
                drivetrain.ignition = false;
                // increase friction for a quick hard stop
                _engfrictionfactor = drivetrain.engineFrictionFactor;
                drivetrain.engineFrictionFactor = 10f;
            }
        }
        else
        {
            // restore old engine friction
            drivetrain.engineFrictionFactor = _engfrictionfactor;
            // On release, the saved friction and ignition return. After a kill the engine is then
            // below `minRPM`, so the start prompt appears.
            drivetrain.ignition = true;
        }
    }

    #region VISUAL EDITING

    /// <summary>
    /// Front wheels get `FrontMesh`. Rear and any other axles get `RearMesh`. Each wheel's `model`
    /// needs a child `MeshFilter` with a `Renderer`.
    /// </summary>
    public void SetWheels(WheelProperties p)
    {
        // Find the current wheel meshes and swap them out, setting the new gameObject as the new model
        if (!p) return;

        Axles axles = GetComponent<Axles>();

        foreach (Wheel wh in axles.frontAxle.wheels)
        {
            MeshFilter mf = wh.model.GetComponentInChildren<MeshFilter>();
            mf.mesh = p.FrontMesh;
            if (p.SecondMaterial != null)
            {
                Renderer rend = mf.GetComponent<Renderer>();
                Material[] mats = rend.sharedMaterials;
                Material[] temp = mats;
                // One material grows to two, keeping slot 0; with two or more, slot 1 is
                // overwritten. `sharedMaterials` returns a copy, so the array must be assigned
                // back.
                if (mats.Length == 1)
                {
                    temp = new Material[2];
                    temp[0] = mats[0];
                }
                temp[1] = p.SecondMaterial;
                rend.sharedMaterials = temp;
            }
            else
            {
                Renderer rend = mf.GetComponent<Renderer>();
                Material[] mats = rend.sharedMaterials;
                Material[] temp = mats;
                if (mats.Length == 2)
                {
                    temp = new Material[1];
                    temp[0] = mats[0];
                    rend.sharedMaterials = temp;
                }
            }
        }

        foreach (Wheel wh in axles.rearAxle.wheels)
        {
            MeshFilter mf = wh.model.GetComponentInChildren<MeshFilter>();
            mf.mesh = p.RearMesh;
            if (p.SecondMaterial != null)
            {
                Renderer rend = mf.GetComponent<Renderer>();
                Material[] mats = rend.sharedMaterials;
                Material[] temp = mats;
                if (mats.Length == 1)
                {
                    temp = new Material[2];
                    temp[0] = mats[0];
                }
                temp[1] = p.SecondMaterial;
                rend.sharedMaterials = temp;
            }
            else
            {
                Renderer rend = mf.GetComponent<Renderer>();
                Material[] mats = rend.sharedMaterials;
                Material[] temp = mats;
                if (mats.Length == 2)
                {
                    temp = new Material[1];
                    temp[0] = mats[0];
                    rend.sharedMaterials = temp;
                }
            }
        }

        foreach (Axle ax in axles.otherAxles)
        {
            foreach (Wheel wh in ax.wheels)
            {
                MeshFilter mf = wh.model.GetComponentInChildren<MeshFilter>();
                mf.mesh = p.RearMesh;
                if (p.SecondMaterial != null)
                {
                    Renderer rend = mf.GetComponent<Renderer>();
                    Material[] mats = rend.sharedMaterials;
                    Material[] temp = mats;
                    if (mats.Length == 1)
                    {
                        temp = new Material[2];
                        temp[0] = mats[0];
                    }
                    temp[1] = p.SecondMaterial;
                    rend.sharedMaterials = temp;
                }
                else
                {
                    Renderer rend = mf.GetComponent<Renderer>();
                    Material[] mats = rend.sharedMaterials;
                    Material[] temp = mats;
                    if (mats.Length == 2)
                    {
                        temp = new Material[1];
                        temp[0] = mats[0];
                        rend.sharedMaterials = temp;
                    }
                }
            }
        }
    }

    public void SetPaint(PaintProperties p)
    {
        if (!p) return;

        // current assumption is only the main body (1 material) will change
        Renderer rend = this.ShadowCasters[0].transform.parent.GetComponent<Renderer>();
        // The body renderer is the parent of the first shadow caster, so at least one caster is
        // required, and only material slot 0 changes.
        Material[] mats = rend.sharedMaterials;
        mats[0] = p.Mat;
        rend.sharedMaterials = mats;
    }

    public void SetAccessories(int[] accessories)
    {
        foreach (AccessoryProperties a in Accessories)
        {
            // `accessories` holds the chosen ID per `AccessoryType` value. For example, entry 3
            // for a type shows only the accessory of that type with ID 3.
            bool show = accessories[(int)a.Type] == a.ID;
            a.Show(show);
            if (a.Type == AccessoryType.Exhaust && show)
            {
                // Get the exhaust particle systems
                ParticleSystem[] exhausts = a.gameObject.GetComponentsInChildren<ParticleSystem>(true);
                // A shown exhaust accessory replaces `Exhausts` with its particle systems,
                // inactive ones included, so `Update` drives those. Otherwise `Exhausts` keeps its
                // previous value.
                Exhausts = new ParticleSystem[exhausts.Length];
                for (int i = 0; i < exhausts.Length; i++)
                {
                    Exhausts[i] = exhausts[i];
                }
            }
        }
    }

    #endregion
}
