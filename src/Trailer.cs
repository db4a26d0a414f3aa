/*
 * Cargo trailer that can hold a child object, reports its type and cache key, and restores its
 * rear-light material on Reset. Setting Job adds the job's weight, scaled by the local player's
 * cargo coefficient, to the base mass. It then retunes every axle's and wheel's suspension rate
 * for the new mass. Setting Job to null restores the base mass.
 */
using UnityEngine;
using System;

using Math = System.Math;

/// <summary>
/// played by the 'trailer' who can be loaded as cargo
/// </summary>
public class Trailer : CargoBase
{
	public TrailerType Type;
	public Collider Stand;
	public Renderer Renderer;
	public Material DefaultMaterial;										// for repainting the rear light
	public int DefaultMaterialSlot;											// rear light index in sharedMaterial[]

    private ConfigurableJoint _joint;
    private GameObject _cargo;
	protected float _mass;
	private int _prefabidx;

	public int PrefabIdx
	{
		get
		{
			return _prefabidx;
		}
		set
		{
			_prefabidx = value;
		}
	}

    public virtual ConfigurableJoint Joint
    {
        get
        {
            if (!_joint)
            {
                _joint = GetComponent<ConfigurableJoint>();
            }
            return _joint;
        }
    }

    protected virtual float Mass
    {
        get
        {
            // Zero means the value has not been read yet. The first read stores the rigidbody
            // mass, which Job then treats as the base that cargo weight is added to.
            if (_mass == 0)
            {
                _mass = GetComponent<Rigidbody>().mass;
            }
            return _mass;
        }
    }

    public override void Reset()
    {
        base.Reset();
		
		// reset color via calling material colorization (no other way so far)
		Material[] matz = Renderer.sharedMaterials;
		// Puts the default material back into the rear-light slot of the shared materials array.
		matz[DefaultMaterialSlot] = DefaultMaterial;
		Renderer.sharedMaterials = matz;
    }

	public override int BaseType()
	{
		return (int)Type;
	}

	public override string GetCacheKey()
	{
		// Appends the prefab index so that trailers built from different prefabs get distinct
		// keys.
		return base.GetCacheKey() + "|" + PrefabIdx.ToString();
	}


	public override bool IsVisibleCargo()
	{
		return true;
	}



    public void AttachCargo(GameObject x)
    {
        _cargo = x;
        // Parents the cargo and places it at the trailer's origin with no local rotation.
        x.transform.parent = transform;
        x.transform.localPosition = Vector3.zero;
        x.transform.localRotation = Quaternion.identity;
    }

    public override GameObject DetachCargo()
    {
        if (_cargo)
        {
            _cargo.transform.parent = null;
        }
        GameObject ret = _cargo;
        // Detaching clears the stored cargo, so a second call returns null.
        _cargo = null;
        return ret;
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
                GetComponent<Rigidbody>().mass = Mass + value.Weight * LocalPlayer.Instance().CargoCoef;

                Axles axles = GetComponent<Axles>();
                Wheel[] wheels = axles.allWheels;


                // Static load per wheel in newtons, using g = 9.8. For example, a mass of 4000
                // over 8 wheels gives 4900.
                float weightPerWheel = GetComponent<Rigidbody>().mass * 9.8f / wheels.Length;
                // Load divided by the front suspension travel, then raised by 15 percent. For
                // example, 4900 over 0.2 is 24500, which becomes 28175. The same rate goes to
                // every axle and wheel.
                float suspensionRate = weightPerWheel / axles.frontAxle.suspensionTravel;
                suspensionRate *= 1.15f;
                axles.frontAxle.suspensionRate = suspensionRate;
                foreach (var w in axles.frontAxle.wheels)
                {
                    w.suspensionRate = suspensionRate;
                }
                axles.rearAxle.suspensionRate = suspensionRate;
                foreach (var w in axles.rearAxle.wheels)
                {
                    w.suspensionRate = suspensionRate;
                }
                foreach (var ax in axles.otherAxles)
                {
                    foreach (var w in ax.wheels)
                    {
                        w.suspensionRate = suspensionRate;
                    }
                    ax.suspensionRate = suspensionRate;
                }
            }
            else
            {
                GetComponent<Rigidbody>().mass = Mass;
            }
        }
    }
}
