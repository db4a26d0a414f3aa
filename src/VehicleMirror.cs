/*
 * Renders a mirror's child camera by hand instead of every frame. It renders only while the mirror
 * is visible and mirrors are enabled, every `UpdateRate` frames from a start frame divisible by
 * `CameraStartSeed`, and only when the mirror's up axis is more than 110 degrees from the main
 * camera's forward. When mirrors are off, it deactivates its GameObject.
 */
using UnityEngine;

public class VehicleMirror : MonoBehaviour
{
    private bool _initialized;
    private int _nextFrame;
    private bool _visible;
    private Camera _camera;
    private Transform _transf;
    public int UpdateRate = 1;
    public int CameraStartSeed = 1;

    void Start()
    {
        _camera = GetComponentInChildren<Camera>();
        _camera.enabled = false;
        _transf = transform;
    }

    void Update()
    {
        if (!_visible) return;

        if (!LocalPlayer.Instance().IsMirrors())
        {
            gameObject.SetActive(false);
            return;
        }

        if (!_initialized && Time.frameCount % CameraStartSeed == 0)
        {
            _initialized = true;
            _nextFrame = Time.frameCount + UpdateRate;
        }

        // With seed 3 and rate 2, a start at frame 9 renders at frames 11, 13 and so on.
        if (Time.frameCount == _nextFrame)
        {
            float ang = Vector3.Angle(_transf.up, Camera.main.transform.forward);
            if (ang > 110f)
            {
                _camera.Render();
            }
            _nextFrame = Time.frameCount + UpdateRate;
        }
    }

    void OnBecameVisible()
    {
        _visible = true;
        _initialized = false; // camera should not start on the first update after being visible - ugly glitch
    }

    void OnBecameInvisible()
    {
        _visible = false;
    }
}
