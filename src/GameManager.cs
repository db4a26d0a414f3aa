/*
 * Scene-level manager that registers itself as a static instance in Awake and exposes the local
 * player, performance stats and the game data catalog. GameData looks up the object named
 * _GameData_ or instantiates GameDataPrefab under that name, so later calls and scenes reuse the
 * catalog kept alive by DontDestroyOnLoad. Update watches the frame rate and switches the game to
 * low quality, once, after a sustained drop. The static helpers search transform hierarchies and
 * rotate 32-bit values.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public GameObject GameDataPrefab;

    private PerformanceStats _stats;

    protected GameObject _localPlayer;
    protected int _lastReceiveTime = 0;
    protected string _onscreenText;
    protected vp_Timer _onscreenTextTimer = null;
    protected LocalPlayer _local;
    private GameDataProperties _gamedata;
    private static GameManager _instance;
    // gamepad
    protected GamepadPlayerInput _gamepadInput;

    // auto quality
    protected bool _autoLowQuality = false;
    /// <summary>
    /// Holds the Time.time at which the current low-FPS stretch began; 0 means no stretch is being
    /// timed.
    /// </summary>
    protected float _lowPerfStartTime = 0f;

    public static GameManager Instance()
    {
        return _instance;
    }

    public bool IsGamepad()
    {
        return (_gamepadInput != null);
    }

    public PerformanceStats PerfStats
    {
        get {
            return _stats;
        }
    }

    public GameObject LocalPlayer
    {
        get
        {
            return _localPlayer;
        }
    }

    public LocalPlayer Local
    {
        get
        {
            return _local;
        }
    }
    public GameDataProperties GameData
    {
        get
        {
            if (_gamedata == null)
            {
                // GameObject.Find matches by name, which is why the new instance is renamed below:
                // later lookups then find it instead of instantiating another.
                GameObject gdobj = GameObject.Find("_GameData_");
                if (gdobj == null)
                {
                    gdobj = Instantiate(GameDataPrefab);
                    gdobj.name = "_GameData_";
                } 
                _gamedata = gdobj.GetComponent<GameDataProperties>();
            }
            return _gamedata;
        }
    }

    protected virtual void Awake()
    {
        _local = global::LocalPlayer.Instance();
        // Instance() returns whichever GameManager ran Awake last, and null before any has.
        _instance = this;
        Application.runInBackground = false;
    }

    public static uint RotateLeft(uint value, int count)
    {
        // Rotates the bits of a 32-bit value, so bits shifted out on one side come back on the
        // other; for example, RotateLeft(0x80000001, 1) gives 0x00000003. C# masks uint shift
        // counts to five bits, so a count of 0 returns the value unchanged.
        return (value << count) | (value >> (32 - count));
    }

    public static uint RotateRight(uint value, int count)
    {
        // Mirror of RotateLeft; RotateRight(0x00000003, 1) gives 0x80000001.
        return (value >> count) | (value << (32 - count));
    }

    private void OnDestroy()
    {
        if (_onscreenTextTimer)
        {
            _onscreenTextTimer.Cancel();
            _onscreenTextTimer = null;
        }
    }

    protected virtual void Start()
    {
        _stats = GetComponent<PerformanceStats>();
    }

    protected virtual void Update()
    {
        // auto low quality check
        if (!_autoLowQuality && _local.GameQuality != Quality.eLow)
        {
            // The check is skipped once auto low quality has fired or when the player already uses
            // low quality. FPS must stay above 0 and below 20 for more than 3 seconds: a drop at t
            // = 10 starts the timer, and the switch happens on the first frame after t = 13. Any
            // frame at 20 or more, or an FPS of 0, resets the timer.
            if (PerfStats.FPS > 0 && PerfStats.FPS < 20f)
            {
                if (_lowPerfStartTime > 0f)
                {
                    if ((Time.time - _lowPerfStartTime) > 3f)
                    {
                        _autoLowQuality = true;
                        OnAutoLowQuality();
                    }
                }
                else
                    _lowPerfStartTime = Time.time;
            }
            else
                _lowPerfStartTime = 0f;
        }
    }

    public virtual void OnAutoLowQuality()
    {
        // Stores the choice on the local player and applies Unity's lowest quality level; the true
        // argument also applies the expensive changes.
        _local.GameQuality = Quality.eLow;
        QualitySettings.SetQualityLevel(0, true);
    }

    public GameObject GetLocalSpawnPoint()
    {
        return null;
    }

    void OnApplicationQuit()
    {
        
    }

    /// <summary>
    /// Searches the descendants of parent depth-first, but not parent itself. Each child's name is
    /// checked before its own children, so the first match in that order wins; returns null when
    /// nothing matches.
    /// </summary>
    public static Transform FindChildTransform(string name, Transform parent)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            var child = parent.GetChild(i);
            if (child.name == name)
                return child;
            if (child.childCount > 0)
            {
                Transform t = FindChildTransform(name, child);
                if (t != null)
                    return t;
            }
        }
        return null;
    }

    public void ShowOnScreenText(string text, float timeout)
    {
        Debug.Log("TODO: ShowOnScreenText " + text);
    }

    public static Transform GetRootTransform(Transform tf)
    {
        // Follows parent links until one is null, so a transform with no parent is its own root.
        Transform parent = tf;
        while (parent.parent != null)
            parent = parent.parent;
        return parent;
    }

    /// <summary>
    /// Returns true when transf is tf itself or any ancestor of tf, found by walking up the parent
    /// chain.
    /// </summary>
    public static bool IsParentTransform(Transform tf, Transform transf)
    {
        if (tf == transf)
            return true;
        Transform parent = tf;
        while (parent.parent != null) 
        { 
            parent = parent.parent;
            if (parent == transf)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Empty hook for subclasses to override.
    /// </summary>
    public virtual void EnableCharacter(bool enable, bool input = false) {}
}
