/*
 * Keeps a pool of traffic vehicles around the local player's vehicle. Start deactivates every
 * vehicle in Vehicles into the available pool. A self-rescheduling timer tick walks the waypoint
 * graph ahead of the player to collect spawn transforms and activates pooled vehicles on them.
 * FixedUpdate returns vehicles that are too far away or behind the player. Vehicles move between
 * _available and _running only through OnSpawnTimer and RemoveRunning. _freeVehicles and _spawns
 * are per-tick state that OnSpawnTimer writes and FindSpawns reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficSystem : MonoBehaviour {

    public int VehicleLimit = 5;
    public GameObject[] Vehicles;
    public float TickInterval = 2.0f;
    public float SpawnDistance = 50.0f;
    public float RemoveDistance = 140.0f;
    /// <summary>
    /// Threshold for the dot product in FixedUpdate: a vehicle is dropped once the player lies more
    /// than 90 units behind it along its heading.
    /// </summary>
    public float RemoveOtherDirection = -90;
    public bool CheckSpawnRay;
    public LayerMask SpawnOcclusionMask;
    public Material[] BodyColors;

    /// <summary>
    /// Cached local player transform, filled lazily by PlayerVehicle.
    /// </summary>
    protected Transform _vehicle;
    protected vp_Timer _spawnTimer;
    protected int _freeVehicles;
    /// <summary>
    /// Time.time before which FixedUpdate skips its removal check.
    /// </summary>
    protected float _nextRemove;

    protected BetterList<GameObject> _available = new BetterList<GameObject>();
    protected BetterList<GameObject> _running = new BetterList<GameObject>();
    protected BetterList<Transform> _spawns = new BetterList<Transform>();
    /// <summary>
    /// Scratch copy used by ReleaseCell and Clear so that _running is not changed while it is being
    /// enumerated.
    /// </summary>
    protected BetterList<GameObject> _tempList = new BetterList<GameObject>();


    /// <summary>
    /// Set in Start and cleared in OnDestroy, so Instance returns null before Start and after
    /// destruction.
    /// </summary>
    private static TrafficSystem _instance;

	void Start ()
    {
        _instance = this;

        foreach (GameObject go in Vehicles)
        {
            go.SetActive(false);
            _available.Add(go);
        }

        // The first tick comes after a fixed two seconds. Later ticks use TickInterval because
        // OnSpawnTimer reschedules itself.
        _spawnTimer = vp_Timer.In(2.0f, OnSpawnTimer, 1);
	}

    /// <summary>
    /// Returns a vehicle to the pool: it leaves _running, joins _available, has its SimpleTraffic
    /// reset and is deactivated. A null argument is ignored.
    /// </summary>
    public void RemoveRunning(GameObject go)
    {
        if (go != null)
        {
            _running.Remove(go);
            _available.Add(go);
            go.GetComponent<SimpleTraffic>().Reset();
            go.SetActive(false);
        }
    }

    void FixedUpdate()
    {
        if (_nextRemove > Time.time)
            return;

        // Limits the removal check to twice a second.
        _nextRemove = Time.time + 0.5f;

        // PlayerVehicle can be null until the local vehicle exists; nothing is measured then.
        if (PlayerVehicle == null)
            return;

        // At most one vehicle is removed per check. The break is needed because RemoveRunning
        // changes _running during this loop.
        foreach (GameObject go in _running)
        {
            // Vector from the vehicle to the player.
            Vector3 path = PlayerVehicle.position - go.transform.position;

            // too far
            if (path.sqrMagnitude > RemoveDistance * RemoveDistance)
            {
                RemoveRunning(go);
                break;
            }

            // wrong direction
            float dist = Vector3.Dot(path, go.transform.forward);
            // The dot product is the player's offset along the vehicle's forward axis. For
            // example, a player 100 units straight behind gives -100, which is below the -90
            // default, so the vehicle is removed.
            if (dist < RemoveOtherDirection)
            {
                RemoveRunning(go);
                break;
            }

        }
    }

    /// <summary>
    /// return the traffic system singleton
    /// </summary>
    public static TrafficSystem Instance()
    {
        return _instance;
    }

    /// <summary>
    /// return the local player's vehicle, which is the target point
    /// </summary>
    protected Transform PlayerVehicle
    {
        get
        {
            // While no local vehicle exists, the game manager is queried again on every read. Once
            // the vehicle is found, its transform is cached.
            if (_vehicle == null)
            {
                CarGameManager gm = GameManager.Instance() as CarGameManager;
                if (gm.LocalVehicle)
                {
                    _vehicle = gm.LocalVehicle.transform;
                }
            }
            return _vehicle;
        }
    }

    void OnDestroy()
    {
        // Cancels the pending tick so that no callback runs on a destroyed system.
        if (_spawnTimer)
        {
            _spawnTimer.Cancel();
            _spawnTimer = null;
        }

        _instance = null;
    }

    /// <summary>
    /// this main loop is run every TickInterval seconds
    /// </summary>
    void OnSpawnTimer()
    {
        _spawns.Clear();
        // Rescheduling first keeps the tick repeating even when nothing spawns. Suspend breaks the
        // chain by cancelling this timer.
        _spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);

        // Number of vehicles that may still be started. FindSpawns reads it to decide when it has
        // collected enough points.
        _freeVehicles = VehicleLimit - _running.size;
        if (_freeVehicles > 0 && PlayerVehicle != null)
        {
            TrafficWaypoint wp = (GameManager.Instance() as CarGameManager).GetPlayerVehicleWaypoint();
            if (wp != null)
            {
                FindSpawns(wp, PlayerVehicle, 0);
            }
        }

        if (_spawns.size > 0)
        {
            // One iteration per free slot. The loop also ends when the pool or the spawn list is
            // empty.
            for (int i = _running.size; i < VehicleLimit; i++)
            {
                // no free vehicles available
                if (_available.size == 0)
                    break;

                if (_spawns.size == 0)
                    break;

                int idx = Random.Range(0, _spawns.size);
                Transform tf = _spawns[idx];

                // A rejected point is dropped and i is decremented, so the same slot is retried
                // with another random point.
                if (!IsSafeSpawn(tf))
                {
                    _spawns.RemoveAt(idx);
                    i--;
                    continue;
                }

                idx = Random.Range(0, _available.size);
                GameObject go = _available[idx];
                SimpleTraffic st = go.GetComponent<SimpleTraffic>();
                _available.RemoveAt(idx);
                st.transform.position = tf.position;
                st.transform.rotation = tf.rotation;
                // Removing the used point keeps two vehicles from starting on the same transform
                // in this tick.
                _spawns.Remove(tf);

                st.Resume();
                // Points the vehicle's current velocity along the spawn's forward axis at half its
                // speed.
                st.GetComponent<Rigidbody>().velocity = st.transform.forward * st.GetComponent<Rigidbody>().velocity.magnitude / 2;

                if (BodyColors.Length > 0)
                {
                    // The materials array is changed locally and then assigned back, because
                    // editing an element of the returned array does not update the renderer.
                    Material[] matz = st.Body.materials;
                    matz[st.BodyColorSlot] = BodyColors[Random.Range(0, BodyColors.Length)];
                    st.Body.materials = matz;
                }

                go.SetActive(true);
                _running.Add(go);
            }
        }
    }

    /// <summary>
    /// Finds all possible spawns inside the local player's block
    /// </summary>
    /// <param name="wp">current traffic waypoint</param>
    /// <param name="player">local player's transform - the point of interest</param>
    /// <param name="distance">distance covered so far - needed for recursive coverage</param>
    /// <returns>list of all available new vehicle spawning points</returns>
    BetterList<Transform> FindSpawns(TrafficWaypoint wp, Transform player, float distance)
    {
        // The tag and speed-limit checks apply only to the waypoint passed in. Waypoints reached
        // later in the loop are filtered point by point in IsSafeSpawn.
        TrafficWaypoint parent = wp;

        if (parent.tag == "NoTraffic")
            return _spawns;

        if (parent.tag == "NoTruckSpawn")
            return _spawns;

        if (parent.SpeedLimit < 0)
            return _spawns;

        while (true)
        {
            // no more free slots
            if (_spawns.size / 2 >= _freeVehicles)
                return _spawns;

            // this section is beyond the spawn distance
            if (distance > SpawnDistance)
            {
                if (CheckSpawnRay)
                {
                    // Beyond twice SpawnDistance, a point is taken only as a fallback when nothing
                    // has been found yet, and the walk ends either way.
                    if (distance > SpawnDistance * 2)
                    {
                        if (_spawns.size == 0)
                        {
                            if (IsSafeSpawn(parent.Transf))
                                _spawns.Add(parent.Transf);
                            if (parent.Opposite != null && IsSafeSpawn(parent.Opposite.Transf))
                                _spawns.Add(parent.Opposite.Transf);

                            return _spawns;
                        }

                        return _spawns;
                    }

                    // check whether the player can see the spawn location. If not, spawn this vehicle.
                    else if (!IsPlayerVisible(player, parent.Transf))
                    {
                        // Between one and two times SpawnDistance, a hidden waypoint is used and
                        // the walk ends. A visible waypoint falls through and the walk continues
                        // further out.
                        if (IsSafeSpawn(parent.Transf))
                            _spawns.Add(parent.Transf);

                        if (parent.Opposite != null && IsSafeSpawn(parent.Opposite.Transf) && !IsPlayerVisible(player, parent.Opposite.Transf))
                            _spawns.Add(parent.Opposite.Transf);

                        return _spawns;
                    }
                }
                else
                {
                    // Without the ray check, the first waypoint past SpawnDistance supplies the
                    // points.
                    if (IsSafeSpawn(parent.Transf))
                        _spawns.Add(parent.Transf);
                    if (parent.Opposite != null && IsSafeSpawn(parent.Opposite.Transf))
                        _spawns.Add(parent.Opposite.Transf);

                    return _spawns;
                }
            }

            // walk on to the next waypoints
            if (parent.Destinations != null && parent.Destinations.Length > 0 && parent.Destinations[0] != null)
            {
                // crossroad: check both directions
                if (parent.Destinations.Length > 1)
                {
                    // At a crossroad, each branch is searched recursively with its own running
                    // distance. All branches add to the shared _spawns, and this call then ends.
                    foreach (TrafficWaypoint tf in parent.Destinations)
                    {
                        FindSpawns(tf, player, distance + CalcSimpleDistance(tf.Transf.position, parent.Transf.position));
                    }
                    return _spawns;
                }

                // single destination: just calc the next target
                else
                {
                    TrafficWaypoint wp0 = parent.Destinations[0];
                    // Distance is summed edge by edge using the XZ metric of CalcSimpleDistance.
                    distance += CalcSimpleDistance(wp0.Transf.position, parent.Transf.position);
                    parent = wp0;

                    // far enough: check visibility
                    if (distance > 16 && CheckSpawnRay && !IsPlayerVisible(player, parent.Transf))
                    {
                        // With the ray check on, any waypoint more than 16 units along that is
                        // hidden from the player is taken even before SpawnDistance, and the walk
                        // ends.
                        if (IsSafeSpawn(parent.Transf))
                            _spawns.Add(parent.Transf);

                        if (parent.Opposite != null && IsSafeSpawn(parent.Opposite.Transf) && !IsPlayerVisible(player, parent.Opposite.Transf))
                            _spawns.Add(parent.Opposite.Transf);

                        return _spawns;
                    }
                }
            }
            else
            {
                // A dead end ends the walk with whatever points were collected.
                return _spawns;
            }
        }
    }

    /// <summary>
    /// calculates a simple XZ delta
    /// </summary>
    float CalcSimpleDistance(Vector3 p1, Vector3 p2)
    {
        // Sum of the X and Z differences, ignoring height. For example, (0,0,0) and (3,5,4) give 3
        // + 4 = 7.
        return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.z - p2.z);
    }

    /// <summary>
    /// determines whether it's okay to spawn a vehicle at this point
    /// </summary>
    bool IsSafeSpawn(Transform tf)
    {
        if (tf.tag == "NoTraffic")
            return false;

        if (tf.tag == "NoTruckSpawn")
            return false;

        // Rejects points within 8 units of any running vehicle.
        foreach (GameObject go in _running)
        {
            float d = (go.transform.position - tf.position).sqrMagnitude;
            if (d < 8*8)
                return false;
        }

        // Also rejects points within 10 units of the player, including exactly 10.
        if ((PlayerVehicle.position - tf.position).sqrMagnitude <= 10*10)
            return false;

        return true;
    }

    /// <summary>
    /// determines whether the player is near a position, and view not blocked
    /// </summary>
    bool IsPlayerVisible(Transform player, Transform spwn)
    {
        Vector3 h = player.position - spwn.position;

        // Casts from the spawn toward the player, stopping one unit short. Any hit on a
        // SpawnOcclusionMask layer means the view is blocked.
        if (Physics.Raycast(spwn.position, h, h.magnitude - 1, SpawnOcclusionMask.value))
        {
            // Debug lines last one second: blue means blocked, red means visible.
            Debug.DrawLine(spwn.position, player.position, Color.blue, 1);
            return false;
        }
        else
        {
            Debug.DrawLine(spwn.position, player.position, Color.red, 1);
            return true;
        }
    }

    /// <summary>
    /// suspend all running vehicles and this system
    /// </summary>
    public void Suspend()
    {
        if (_spawnTimer != null)
        {
            _spawnTimer.Cancel();
            _spawnTimer = null;
        }

        foreach (GameObject go in _running)
        {
            go.GetComponent<SimpleTraffic>().Suspend();
        }
    }

    /// <summary>
    /// resume all running vehicles and this system
    /// </summary>
    public void Resume()
    {
        // Schedules a new tick after TickInterval without checking _spawnTimer.
        _spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);

        foreach (GameObject go in _running)
        {
            go.GetComponent<SimpleTraffic>().Resume();
        }
    }

    /// <summary>
    /// remove all vehicles approaching a level cell
    /// </summary>
    /// <param name="transf">transform whose cell must be freed</param>
    public void ReleaseCell(Transform transf)
    {
        _tempList.Clear();

        // Matching vehicles are gathered first and removed afterwards, because RemoveRunning
        // changes _running.
        foreach (GameObject go in _running)
        {
            SimpleTraffic st = go.GetComponent<SimpleTraffic>();
            if (st.IsDepending(transf))
            {
                _tempList.Add(go);
            }
        }

        for (int i = 0; i < _tempList.size; i ++)
        {
            RemoveRunning(_tempList[i]);
        }
    }
    /// <summary>
    /// releases all vehicles
    /// </summary>
    public void Clear()
    {
        _tempList.Clear();
        // Copies all running vehicles so each can be returned to the pool without changing the
        // list being enumerated.
        foreach (var go in _running)
        {
            _tempList.Add(go);
        }
        for (int i = 0; i < _tempList.size; i++)
        {
            RemoveRunning(_tempList[i]);
        }
    }

}
