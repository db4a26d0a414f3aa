/*
 * Portal to another map. It stays disabled after loading until Activate turns on its collider and
 * particle effect. While at least one "IWTrigger" collider is inside and the player's vehicle is
 * below 3 km/h, Update asks the game manager to change to MapName at Spawn. The count is then
 * zeroed, so the request is made only once.
 */
using UnityEngine;
using System.Collections;

public class IWChangeMap : IWAsset
{
	[HideInInspector]
	public string MapName;

	[HideInInspector]
	public string Spawn;

	public GameObject Particle;

	/// <summary>
	/// Number of "IWTrigger" colliders currently inside. Exits never take it below zero.
	/// </summary>
	public int _count = 0;

	protected void Update()
	{
		if (_count > 0)
		{
			CTSGameManager cgm = GameManager.Instance() as CTSGameManager;

			if (cgm.VIM.Drivetrain.FakeVeloKmh < 3)
			{
				// Zeroed before the call, so the next frame does not request the change again.
				_count = 0;
				cgm.OnChangeMap(this);
			}
		}
	}

	public override object SerializeCustom()
	{
		// Order [MapName, Spawn] must match the indexes read in DeSerializeCustom.
		return new System.Collections.Generic.List<string>() { MapName, Spawn };
	}

	public override void DeSerializeCustom(object custom)
	{
		if (custom == null)
		{
			return;
		}

		System.Collections.IList lst = custom as System.Collections.IList;

		MapName = lst[0] as string;
		Spawn = lst[1] as string;

		// Loaded portals start inactive; Activate re-enables the collider and the particle effect.
		GetComponent<Collider>().enabled = false;

		Particle.SetActive(false);

		_count = 0;

		CTSGameManager cgm = GameManager.Instance() as CTSGameManager;

		if (cgm != null)
		{
			cgm.OnChangeMapLoaded(this);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag != "IWTrigger")
		{
			return;
		}

		_count++;
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag != "IWTrigger")
		{
			return;
		}

		if (_count > 0)
		{
			_count--;
		}
	}

	public void Activate()
	{
		GetComponent<Collider>().enabled = true;
		Particle.SetActive(true);
	}
}
