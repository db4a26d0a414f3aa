/*
 * Trailer for a light truck whose cargo weight, scaled by WeightPercentage and the player's cargo
 * factor, is added to the rigidbody mass whenever a job is set. Suspension on every axle and wheel
 * is then stiffened to match. Attach detaches the trailer parts from the hierarchy so they move on
 * their own, Detach puts them back under the remembered parent, and OnMapShift moves them by hand
 * while they are detached.
 */
using UnityEngine;

public class LTTrailer : Trailer
{
	public float WeightPercentage = 0.5f;
	public GameObject[] TrailerComponents;
	public Rigidbody TrailerRigidBody;
	public Axles[] TrailerAxles;
	public Transform SpawnLocation;
	public ConfigurableJoint Connection;

	[HideInInspector]
	public LightCargo TruckCargo;

	private Transform _parent;

	protected override float Mass
	{
		get
		{
			// The unloaded mass is cached on first read, so setting a job again adds cargo weight
			// to the empty mass rather than piling it up.
			if (_mass == 0)
			{
				_mass = TrailerRigidBody.mass;
			}

			return _mass;
		}
	}

	public override Job Job
	{
		get
		{
			return base.Job;
		}
		set 
		{
			base.Job = value;

			if (value != null)
			{
				// For example, with an empty mass of 1000, a weight of 2000, a factor of 1 and
				// 0.5: mass 2000, 2000*9.8/4 = 4900 per wheel on four wheels, 4900/0.3 travel ≈
				// 16333, times 1.15 ≈ 18783 as the suspension rate.
				TrailerRigidBody.mass = Mass + value.Weight * LocalPlayer.Instance().CargoCoef * WeightPercentage;

				Wheel[] wheels = GetAllTrailerWheels();
				float weightPerWheel = TrailerRigidBody.mass * 9.8f / wheels.Length;
				float suspensionRate = weightPerWheel / GetTrailerSuspensionTravel();
				suspensionRate *= 1.15f;

				SetAxleSuspensionRate(suspensionRate);

				foreach (Wheel w in wheels)
				{
					w.suspensionRate = suspensionRate;
				}
			}
			else
			{
				// A null job restores the unloaded mass.
				TrailerRigidBody.mass = Mass;
			}
		}
	}

	public override ConfigurableJoint Joint
	{
		get
		{
			return Connection;
		}
	}
	
	public Wheel[] GetAllTrailerWheels()
	{
		System.Collections.Generic.List<Wheel> allWheels = new System.Collections.Generic.List<Wheel>();
		
		foreach (Axles ax in TrailerAxles)
		{
			allWheels.AddRange(ax.allWheels);
		}
		
		return allWheels.ToArray();
	}
	
	private float GetTrailerSuspensionTravel()
	{
		if (TrailerAxles != null && TrailerAxles.Length > 0)
		{
			return TrailerAxles[0].frontAxle.suspensionTravel;
		}
		
		// Used when there are no axles.
		return 0.3f;
	}
	
	private void SetAxleSuspensionRate(float rate)
	{
		foreach (Axles ax in TrailerAxles)
		{
			ax.frontAxle.suspensionRate = rate;
			ax.rearAxle.suspensionRate = rate;
			
			foreach (Axle ox in ax.otherAxles)
			{
				ox.suspensionRate = rate;
			}
		}
	}

	public void Attach()
	{
		// The parent is remembered so Detach can put the components back; Attach has to run before
		// Detach.
		_parent = Transf.parent;

		foreach (GameObject go in TrailerComponents)
		{
			go.transform.localRotation = Quaternion.identity;
			go.transform.parent = null;
		}
	}

	public void Detach()
	{
		foreach (GameObject go in TrailerComponents)
		{
			go.transform.parent = _parent;
			go.transform.localRotation = Quaternion.identity;
		}
	}

	public void OnMapShift(Vector3 shift)
	{
		foreach (GameObject go in TrailerComponents)
		{
			// Detached components don't follow their parent, so a map shift has to move each one
			// directly.
			go.transform.position += shift;
		}
	}

	public override IWCargoCenter CargoCenter
	{
		get
		{
			return base.CargoCenter;
		}
		set
		{
			base.CargoCenter = value;
			// Passed on so the cargo this trailer carries points at the same cargo center.
			TruckCargo.CargoCenter = value;
		}
	}
}
