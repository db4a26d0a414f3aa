using UnityEngine;

/// <summary>
/// Top camera: follows its parent (the vehicle) from above, keeping the offset and heading it had
/// at Reset, so the view does not turn with the vehicle.
/// </summary>
public class CameraTopFollow : MonoBehaviour
{
    private Vector3 _offset;
    private Quaternion _rotation;

    public void Reset()
    {
        Transform p = transform.parent;
        _offset = p ? transform.position - p.position : Vector3.zero;
        _rotation = transform.rotation;
    }

    void LateUpdate()
    {
        Transform p = transform.parent;
        if (p)
        {
            transform.position = p.position + _offset;
            transform.rotation = _rotation;
        }
    }
}
