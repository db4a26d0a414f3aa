// Stand-in for the camera path asset's CameraPathAnimator: PlayForward/PlayReverse/Seek move its normalized animation time only; it moves nothing else.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
    /// <summary>Seconds of game time from start to end.</summary>
    public float animationDuration = 1f;
    /// <summary>Position on the path, 0 (start) to 1 (end).</summary>
    public float animationTime;
    int _direction;

    public void PlayForward() => _direction = 1;
    public void PlayReverse() => _direction = -1;

    /// <summary>Jumps to time and stops playing.</summary>
    public void Seek(float time)
    {
        animationTime = Mathf.Clamp01(time);
        _direction = 0;
    }

    void Update()
    {
        if (_direction == 0) return;
        animationTime = Mathf.Clamp01(animationTime + _direction * (animationDuration > 0f ? Time.deltaTime / animationDuration : 1f));
        if (animationTime == (_direction > 0 ? 1f : 0f)) _direction = 0;
    }
}
