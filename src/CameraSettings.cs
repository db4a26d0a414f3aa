using UnityEngine;

/// <summary>
/// Optional settings of a driving-camera anchor: the follow camera looks at HeightRatio of its
/// height above the vehicle.
/// </summary>
public class CameraSettings : MonoBehaviour
{
    public float HeightRatio = 0.5f;
}
