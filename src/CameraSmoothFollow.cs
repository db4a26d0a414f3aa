using UnityEngine;

/// <summary>
/// Follow camera: trails Target at Distance behind and Height above it, looking at the point
/// TargetHeightRatio of Height above the target; Reset jumps there at once.
/// </summary>
public class CameraSmoothFollow : MonoBehaviour
{
    public Transform Target;
    public float Distance = 10f;
    public float Height = 4f;
    public float TargetHeightRatio = 0.5f;
    public float Damping = 3f;
    // Set while reversing; there is no orbit control to lock in this project.
    public bool LockWhenOrbited;

    void LateUpdate()
    {
        Follow(Mathf.Clamp01(Damping * Time.deltaTime));
    }

    public void Reset()
    {
        Follow(1f);
    }

    private void Follow(float t)
    {
        if (!Target)
        {
            return;
        }
        Vector3 wanted = Target.position - Target.forward * Distance + Vector3.up * Height;
        transform.position = Vector3.Lerp(transform.position, wanted, t);
        transform.LookAt(Target.position + Vector3.up * (Height * TargetHeightRatio));
    }
}
