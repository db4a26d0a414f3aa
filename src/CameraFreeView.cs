using UnityEngine;

/// <summary>
/// First-person camera: sits at Target (an anchor in the cab of the Controller's vehicle) and
/// turns with it; Reset puts it there at once.
/// </summary>
public class CameraFreeView : MonoBehaviour
{
    public Transform Target;
    public CarController Controller;

    void LateUpdate()
    {
        Reset();
    }

    public void Reset()
    {
        if (Target)
        {
            transform.position = Target.position;
            transform.rotation = Target.rotation;
        }
    }
}
