using UnityEngine;

/// <summary>
/// Trigger of a depot's parking spot: cargo of the player parked in it gets this depot, and the
/// game shows the delivery button; leaving takes both back.
/// </summary>
public class ParkingHelper : MonoBehaviour
{
    private CargoBase _parked;

    /// <summary>
    /// Forgets the parked cargo when the spot opens again.
    /// </summary>
    public void Reset()
    {
        _parked = null;
    }

    void OnTriggerEnter(Collider other)
    {
        CargoBase cb = PlayerCargo(other);
        if (cb != null && _parked == null)
        {
            _parked = cb;
            IWCargoCenter cc = GetComponentInParent<IWCargoCenter>();
            cb.CargoCenter = cc;
            cc.StartParking(cb);
            Notify(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        CargoBase cb = PlayerCargo(other);
        if (cb != null && cb == _parked)
        {
            _parked = null;
            cb.CargoCenter = null;
            GetComponentInParent<IWCargoCenter>().StopParking(cb);
            Notify(false);
        }
    }

    /// <summary>
    /// The cargo that parks: the trailer the player tows, or, for a light truck, the truck's own
    /// cargo part while it is loaded.
    /// </summary>
    private CargoBase PlayerCargo(Collider other)
    {
        IWPlayer p = IWPlayer.Instance;
        Rigidbody rb = other.attachedRigidbody;
        VehicleInputManager vim = p ? p.GetComponent<VehicleInputManager>() : null;
        if (!rb || !vim || vim.Cargo == null)
        {
            return null;
        }
        CargoBase cb = rb.GetComponent<CargoBase>();
        return (cb != null && (cb == vim.Cargo || rb.gameObject == p.gameObject)) ? cb : null;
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
