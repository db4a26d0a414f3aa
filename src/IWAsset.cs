using UnityEngine;

/// <summary>
/// Base of the objects a map cell gets from the map file. After placing one, the world manager
/// hands it the custom value saved with it; SerializeCustom gives the value to save (null for
/// none).
/// </summary>
public class IWAsset : MonoBehaviour
{
    private Transform _transf;

    public Transform Transf
    {
        get
        {
            if (_transf == null)
            {
                _transf = transform;
            }
            return _transf;
        }
    }

    public virtual object SerializeCustom()
    {
        return null;
    }

    public virtual void DeSerializeCustom(object custom)
    {
    }
}
