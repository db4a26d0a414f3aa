using UnityEngine;

/// <summary>
/// Base of the cargo a truck takes from a depot (trailers, light cargo). current is the cargo
/// waiting at a depot that the player's vehicle is touching, found by this object's trigger.
/// </summary>
public class CargoBase : MonoBehaviour
{
    public static CargoBase current;

    // tow point
    public Transform Anchor;

    private Transform _transf;
    private Job _job;
    private IWCargoCenter _cargoCenter;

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

    public virtual Job Job
    {
        get { return _job; }
        set { _job = value; }
    }

    public virtual IWCargoCenter CargoCenter
    {
        get { return _cargoCenter; }
        set { _cargoCenter = value; }
    }

    /// <summary>
    /// Readies the object for its pool: no depot, and no longer the current cargo.
    /// </summary>
    public virtual void Reset()
    {
        _cargoCenter = null;
        if (current == this)
        {
            current = null;
        }
    }

    public virtual bool IsVisibleCargo()
    {
        return false;
    }

    /// <summary>
    /// Pool key of this object, "t|" plus the base type.
    /// </summary>
    public virtual string GetCacheKey()
    {
        return "t|" + BaseType().ToString();
    }

    public virtual int BaseType()
    {
        return -1;
    }

    /// <summary>
    /// Takes off the load this cargo carries and returns it; null when it carries none.
    /// </summary>
    public virtual GameObject DetachCargo()
    {
        return null;
    }

    void OnTriggerEnter(Collider other)
    {
        if (IsPlayer(other))
        {
            current = this;
            Notify(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (current == this && IsPlayer(other))
        {
            current = null;
            Notify(false);
        }
    }

    void OnDisable()
    {
        if (current == this)
        {
            current = null;
            Notify(false);
        }
    }

    /// <summary>
    /// Only cargo waiting at a depot counts, touched by the player's vehicle.
    /// </summary>
    private bool IsPlayer(Collider other)
    {
        IWPlayer p = IWPlayer.Instance;
        Rigidbody rb = other.attachedRigidbody;
        return p && rb && rb.gameObject == p.gameObject && _cargoCenter != null;
    }

    private static void Notify(bool triggered)
    {
        CTSGameManager gm = GameManager.Instance() as CTSGameManager;
        if (gm)
        {
            gm.OnCargoTriggered(triggered);
        }
    }
}
