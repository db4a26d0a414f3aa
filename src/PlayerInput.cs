using UnityEngine;

/// <summary>
/// Base of the vehicle inputs. A subclass gives throttle, brake and steering; this base holds the
/// controls all modes share (gear up/down, engine start/stop, turn signals, horn) and the gear and
/// signal displays, and calls the vehicle back through GearboxAction and the bound callbacks.
/// </summary>
public abstract class PlayerInput : MonoBehaviour
{
    public GameObject GearUpObject;
    public GameObject GearDownObject;
    public UILabel GearLabel;
    public GameObject EngineObject;
    public UILabel EngineLabel;
    public GameObject DirLeftObject;
    public GameObject DirRightObject;
    public GameObject DirLeftLight;
    public GameObject DirRightLight;
    public GameObject HornObject;

    /// <summary>
    /// Receives object[]{bool direct, int value}: a gear when direct, else a direction (+1 up,
    /// -1 down).
    /// </summary>
    public SSTools.CallbackArg GearboxAction;

    protected LocalPlayer _local;
    protected SSTools.Callback _DirLeftAction;
    protected SSTools.Callback _DirRightAction;
    protected SSTools.CallbackArg _HornAction;
    protected SSTools.CallbackArg _EngineAction;
    protected int _gear;
    protected int _gearbox;
    protected Drivetrain _drivetrain;

    public int Gear
    {
        get { return _gear; }
    }

    void Awake()
    {
        _local = LocalPlayer.Instance();
    }

    protected virtual void Start()
    {
        if (GearUpObject) UIEventListener.Get(GearUpObject).onPress += (go, down) => { if (down) RequestGear(1); };
        if (GearDownObject) UIEventListener.Get(GearDownObject).onPress += (go, down) => { if (down) RequestGear(-1); };
        if (EngineObject) UIEventListener.Get(EngineObject).onPress += (go, down) => { if (_EngineAction != null) _EngineAction(down); };
        if (DirLeftObject) UIEventListener.Get(DirLeftObject).onPress += (go, down) => { if (down && _DirLeftAction != null) _DirLeftAction(); };
        if (DirRightObject) UIEventListener.Get(DirRightObject).onPress += (go, down) => { if (down && _DirRightAction != null) _DirRightAction(); };
        if (HornObject) UIEventListener.Get(HornObject).onPress += (go, down) => { if (_HornAction != null) _HornAction(down); };
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    /// <summary>
    /// brakeInput and handbrakeInput 0..1, steerInput -1 (left) .. 1 (right).
    /// </summary>
    public abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput);

    public virtual void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public virtual void BindCallbacks(SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn, SSTools.CallbackArg engine)
    {
        _DirLeftAction = dirleft;
        _DirRightAction = dirright;
        _HornAction = horn;
        _EngineAction = engine;
    }

    /// <summary>
    /// One button starts a stopped engine and stops a running one.
    /// </summary>
    public void ShowEngineStart(bool show)
    {
        ShowEngine(show, "START");
    }

    public void ShowEngineStop(bool show)
    {
        ShowEngine(show, "STOP");
    }

    private void ShowEngine(bool show, string text)
    {
        if (EngineObject) EngineObject.SetActive(show);
        if (EngineLabel) EngineLabel.text = text;
    }

    /// <summary>
    /// Shows the gear: R below neutral, N, then 1, 2...
    /// </summary>
    public void SetGear(int gear)
    {
        _gear = gear;
        if (GearLabel && _drivetrain)
        {
            int n = _drivetrain.neutral;
            GearLabel.text = (gear < n) ? "R" : (gear == n) ? "N" : (gear - n).ToString();
        }
    }

    /// <summary>
    /// gearbox 0 is automatic (up/down ask for first or reverse), 1 and 2 step through the gears.
    /// </summary>
    public void SetGearbox(int gearbox, Drivetrain dt)
    {
        _gearbox = gearbox;
        _drivetrain = dt;
    }

    public void SetDirLights(bool left, bool right, bool on)
    {
        if (DirLeftLight) DirLeftLight.SetActive(left && on);
        if (DirRightLight) DirRightLight.SetActive(right && on);
    }

    protected void RequestGear(int dir)
    {
        if (GearboxAction == null)
        {
            return;
        }
        if (_gearbox == (int)GearboxType.eAutomatic || !_drivetrain)
        {
            GearboxAction(new object[] { false, dir });
        }
        else
        {
            GearboxAction(new object[] { true, Mathf.Clamp(_gear + dir, 0, _drivetrain.gearRatios.Length - 1) });
        }
    }
}
