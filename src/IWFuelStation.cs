/*
 * Tells the game manager when the first vehicle collider enters the station trigger and when the
 * last one leaves. A counter of entries makes each notification fire only once.
 */
using UnityEngine;

public class IWFuelStation : IWAsset
{
	private int _counter = 0;

	void OnTriggerEnter(Collider other)
	{
		VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();

		if (vim)
		{
			if (_counter == 0)
			{
				(GameManager.Instance() as CTSGameManager).OnFuelStation(true);
			}

			// Counts collider entries rather than vehicles, so a vehicle with several colliders
			// adds several.
			++_counter;
		}
	}

	void OnTriggerExit(Collider other)
	{
		VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();

		if (vim)
		{
			--_counter;

			if (_counter == 0)
			{
				(GameManager.Instance() as CTSGameManager).OnFuelStation(false);
			}
		}
	}

	void OnDisable()
	{
		// Exits are missed while disabled, so the count starts over at zero.
		_counter = 0;
	}
}
