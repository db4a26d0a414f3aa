/*
 * Keeps a set of spawn points where jobs appear as cargo objects, and the list of objects placed
 * there, plus one parking marker that can sit on a free spot. InitJobs walks the job list and the
 * Spawns array with one shared index, so job n always lands on spawn n. Jobs with ID 0, and
 * trailers that fail to spawn, leave their spot free for parking; cargo that would overlap the
 * player's vehicle is returned to the cache instead. ResetCargo, run on every enable, returns all
 * placed objects to the game manager's cache and clears the guard so InitJobs can fill the center
 * again. SerializeCustom and DeSerializeCustom share one fixed list layout.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class IWCargoCenter : IWAsset
{
	/// <summary>
	/// Indexed in step with the job list passed to InitJobs, so that list must not be longer than
	/// this array.
	/// </summary>
	public Transform[] Spawns;

	/// <summary>
	/// Set by InitJobs and cleared by ResetCargo; while set, further InitJobs calls do nothing.
	/// </summary>
	bool _initialized = false;

	[SerializeField, HideInInspector]
	public bool RegularTruck = true;

	[SerializeField, HideInInspector]
	public string Name;

	[SerializeField, HideInInspector]
	public TrailerType AvailableTrailers;

	[SerializeField, HideInInspector]
	public TrailerType ReceiveTrailers;

	[SerializeField, HideInInspector]
	public CargoType AvailableCargo;

	[SerializeField, HideInInspector]
	public CargoType ReceiveCargo;

	public bool International;

	public GameObject ParkingEffect;

	/// <summary>
	/// Fetched in DeSerializeCustom. ReleaseCargoBase and InitJobs use it without a null check, so
	/// the center must be deserialized before cargo is placed or released.
	/// </summary>
	CTSGameManager _cgm;

	/// <summary>
	/// Every cargo object currently parented to this center; ResetCargo returns each one to the
	/// cache.
	/// </summary>
	List<CargoBase> _cargo = new List<CargoBase>();
	/// <summary>
	/// Spawn points that InitJobs left empty; EnableParking picks one of them at random.
	/// </summary>
	List<Transform> _parkingSpots = new List<Transform>();
	ParkingHelper _ph;

	public bool Initialized
	{
		get { return _initialized; }
	}

	void Start()
	{
		// The spawn transforms only mark positions, so they are hidden once the center starts.
		foreach (Transform t in Spawns)
		{
			t.gameObject.SetActive(false);
		}
	}

	protected void Update()
	{
		UpdateCargoCenter();
	}

	public ParkingHelper Parking
	{
		get
		{
			// Looked up once and cached. The helper stays null when no ParkingEffect is assigned.
			if (_ph == null && ParkingEffect)
			{
				_ph = ParkingEffect.GetComponent<ParkingHelper>();
			}

			return _ph;
		}
	}

	void UpdateCargoCenter()
	{
    }

	public override void DeSerializeCustom(object custom)
	{
		IDictionary dict = custom as IDictionary;

		if (dict != null && dict.Contains("CargoCenter"))
		{
			IList lst = dict["CargoCenter"] as IList;

			// Index 0 holds the spawn count written by SerializeCustom and is not read back.
			// Indexes 1 to 6 must be present or the indexer throws.
			Name = lst[1] as string;
			RegularTruck = Convert.ToInt32(lst[2]) == 1;
			AvailableTrailers = (TrailerType)Convert.ToInt32(lst[3]);
			ReceiveTrailers = (TrailerType)Convert.ToInt32(lst[4]);
			AvailableCargo = (CargoType)Convert.ToInt32(lst[5]);
			ReceiveCargo = (CargoType)Convert.ToInt32(lst[6]);

			// With only seven entries, the current International value is kept.
			if (lst.Count > 7)
			{
				International = Convert.ToInt32(lst[7]) == 1;
			}

			if (_cgm == null)
			{
				// Fetched lazily because the manager may not have been looked up yet when data is
				// loaded.
				_cgm = GameManager.Instance() as CTSGameManager;
			}

			if (_cgm)
			{
				_cgm.OnCargoCenterLoaded(this);
			}
		}
	}

	public override object SerializeCustom()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		List<object> lst = new List<object>();

		// Layout: [0] spawn count, [1] Name, [2] RegularTruck as 1/0, [3..6] trailer and cargo
		// enums as ints, [7] International as 1/0. DeSerializeCustom reads these same positions.
		lst.Add(Spawns.Length);
		lst.Add(Name);
		lst.Add(RegularTruck ? 1 : 0);
		lst.Add((int)AvailableTrailers);
		lst.Add((int)ReceiveTrailers);
		lst.Add((int)AvailableCargo);
		lst.Add((int)ReceiveCargo);
		lst.Add(International ? 1 : 0);

		dict.Add("CargoCenter", lst);

		return dict;
	}

	void OnEnable()
	{
		// Each time the center is enabled it starts empty and uninitialized.
		ResetCargo();
	}

	public bool IsParkingEnabled()
	{
		return ParkingEffect.activeSelf;
	}

	public void ResetCargo()
	{
		_initialized = false;

		if (_cargo != null)
		{
			for (int i = 0; i < _cargo.Count; i++)
			{
				// Each object is released before the list is cleared, so none is left active
				// outside the cache.
				ReleaseCargoBase(_cargo[i].gameObject);
			}

			_cargo.Clear();
			
			if (_parkingSpots != null)
			{
				_parkingSpots.Clear();
			}
		}

		if (ParkingEffect != null)
		{
			ParkingEffect.SetActive(false);
		}
	}

	void ReleaseCargoBase(GameObject go)
	{
		// The carrier and the cargo it holds are cached under separate keys. The cargo's key is
		// "c|" plus its Tag integer, so a Tag value of 7 gives "c|7". The cargo goes back first,
		// then the carrier, and only then is the carrier reset.
		CargoBase cgo = go.GetComponent<CargoBase>();
		GameObject cargo = cgo.DetachCargo();

		cgo.Job = null;

		if (cargo != null)
		{
			Tag t = cargo.GetComponent<Tag>();

			_cgm.ReleaseCacheObject("c|" + t.IntValue.ToString(), cargo);
		}

		_cgm.ReleaseCacheObject(cgo.GetCacheKey(), go);
		cgo.Reset();
	}

	public void InitJobs(List<Job> lst, bool parking = false)
	{
		if (_initialized)
		{
			return;
		}

		_initialized = true;

		// Each placed object takes a spawn index, and idx moves on for every job even when it is
		// skipped. For example, jobs {ID 0, trailer, light} use Spawns[0] as a parking spot,
		// Spawns[1] for the trailer and Spawns[2] for the light cargo.
		_cargo.Clear();

		GameDataProperties gdp = GameManager.Instance().GameData;
		VehicleInputManager vim = IWPlayer.Instance.GetComponent<VehicleInputManager>();
		// Player vehicle bounds are read once; any spawned cargo whose bounds intersect them is
		// released again at once. That spot is not added to the parking list either.
		Bounds vim_bounds = vim.GetBounds();
		int idx = 0;

		foreach (Job j in lst)
		{
			if (j.ID == 0)
			{
				_parkingSpots.Add(Spawns[idx]);
				idx++;
				continue;
			}

			Transform spawn = Spawns[idx];

			if (j.LightTruck)
			{
				GameObject lc = _cgm.SpawnLightCargo(j, spawn.position, spawn.rotation.eulerAngles, -1);
				Bounds lc_bounds = SSTools.CalculateBounds(lc); 

				if (vim_bounds.Intersects(lc_bounds))
				{
					idx++;

					CargoBase t = lc.GetComponent<CargoBase>();

					_cgm.ReleaseCacheObject(t.GetCacheKey(), lc);
					continue;
				}

				LightCargo l = lc.GetComponent<LightCargo>();

				l.Transf.parent = Transf;

				// Pickup is off whenever parking is requested. When the player drives a
				// LightTruck, the job's TrailerType bitmask must also be 0 or share a bit with the
				// truck's trailer; for example 6 & 4 = 4 > 0 means active, 2 & 4 = 0 means
				// inactive.
				bool activate = !parking;
				LightTruck lt = _cgm.VIM as LightTruck;

				if (lt != null)
				{
					activate = activate && (j.TrailerType == 0 || ((j.TrailerType != 0) && ((j.TrailerType & (int)lt.Trailer) > 0)));
				}

				l.ActivatePickup(activate);

				if (l.CargoRenderer != null)
				{
					l.CargoRenderer.gameObject.SetActive(true);
				}

				l.Job = j;
				l.CargoCenter = this;
				_cargo.Add(l);
				idx++;
				continue;
			}

			GameObject go = _cgm.SpawnTrailer(j, spawn.position, spawn.rotation.eulerAngles, -1);

			// A null result means no trailer could be spawned, so that spot becomes a parking spot
			// instead.
			if (go)
			{
				Trailer t = go.GetComponent<Trailer>();
				Bounds t_bounds = SSTools.CalculateBounds(go);

				if (vim_bounds.Intersects(t_bounds))
				{
					idx++;
					ReleaseCargoBase(go);
					continue;
				}

				t.Transf.parent = Transf;
				t.CargoCenter = this;
				_cargo.Add(t);
			}
			else
			{
				_parkingSpots.Add(Spawns[idx]);
			}

			idx++;
		}

		// Parking is enabled only after the loop, once every free spot has been gathered.
		if (parking)
		{
			EnableParking();
		}
	}

	public void EnableParking()
	{
		// With no free spot the marker stays as it is.
		if (_parkingSpots.Count == 0)
		{
			return;
		}

		Transform spawn = _parkingSpots[UnityEngine.Random.Range(0, _parkingSpots.Count)];

		ParkingEffect.transform.position = spawn.position;
		ParkingEffect.transform.rotation = spawn.rotation;
		ParkingEffect.SetActive(true);

		Parking.Reset();
	}

	public void Remove(CargoBase t)
	{
		// The parent is cleared only when it is this center, so cargo already moved under another
		// parent keeps that parent.
		if (t.Transf.parent == Transf)
		{
			t.Transf.parent = null;
		}

		_cargo.Remove(t);
	}

	public void Add(CargoBase t)
	{
		t.Transf.parent = Transf;
		_cargo.Add(t);
	}

	public void RemoveParking()
	{
		ParkingEffect.SetActive(false);
	}

	public void ActivatePickup(bool activate)
	{
		// act is reset for each LightCargo, so one item's result does not carry over to the next.
		// The rule matches the one in InitJobs; cargo without a job is left unchanged.
		bool act = activate;
		LightTruck lt = _cgm.VIM as LightTruck;

		foreach (CargoBase t in _cargo)
		{
			LightCargo l = t as LightCargo;

			if ((l != null) && l.Job != null)
			{
				act = activate;

				Job j = l.Job;

				if (lt != null)
				{
					act = act && (j.TrailerType == 0 || ((j.TrailerType != 0) && ((j.TrailerType & (int)lt.Trailer) > 0)));
				}

				l.ActivatePickup(act);
			}
		}
	}

	public void StartParking(CargoBase t)
	{
		Debug.Log("Start Parking: " + t.gameObject.name);
	} 

	public void StopParking(CargoBase t)
	{
		Debug.Log("Stop Parking: " + t.gameObject.name);
	}
}
