using UnityEngine;

/// <summary>
/// A pooled traffic car: drives at Speed towards the next waypoint of the last traffic waypoint it
/// crossed (straight on until it crosses one), registered on the waypoint it heads for.
/// </summary>
public class SimpleTraffic : MonoBehaviour
{
    public Renderer Body;
    public int BodyColorSlot;
    public float Speed = 10f;

    private TrafficWaypoint _target;
    private bool _suspended;
    private Rigidbody _rb;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (_suspended)
        {
            return;
        }
        if (_target)
        {
            Vector3 to = _target.Transf.position - transform.position;
            to.y = 0f;
            if (to.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.LookRotation(to);
            }
        }
        _rb.velocity = transform.forward * Speed;
    }

    void OnTriggerEnter(Collider col)
    {
        TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();
        if (tw && (tw == _target || _target == null))
        {
            SetTarget(tw.GetNextWaypoint());
        }
    }

    private void SetTarget(TrafficWaypoint tw)
    {
        if (_target) _target.RemoveSimpleVehicle(this);
        _target = tw;
        if (_target) _target.AddSimpleVehicle(this);
    }

    /// <summary>
    /// Back to the pool: no waypoint, standing still.
    /// </summary>
    public void Reset()
    {
        SetTarget(null);
        _rb.velocity = Vector3.zero;
    }

    public void Suspend()
    {
        _suspended = true;
        _rb.velocity = Vector3.zero;
    }

    public void Resume()
    {
        _suspended = false;
    }

    /// <summary>
    /// True when the car heads for a waypoint under t (a cell about to be released).
    /// </summary>
    public bool IsDepending(Transform t)
    {
        return _target && GameManager.IsParentTransform(_target.Transf, t);
    }
}
