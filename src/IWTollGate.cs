/*
 * Toll or ferry gate that counts player vehicles and traffic vehicles in its trigger separately.
 * When the first player collider enters, a gate priced at 0.01 or less just opens, and a dearer
 * one hands over to the game manager. Traffic opens the gate on first entry and closes it when the
 * last traffic collider leaves. Open and Close swap the barrier collider and play the rotation
 * tween forward or in reverse.
 */
using UnityEngine;
using System.Collections;

public class IWTollGate : IWAsset
{
	public bool Ferry;
	public float PriceInAdValue = 0.1f;
	public Transform Gate;
	public bool Active = true;
	public Collider GateCollider;

	private TweenRotation _tw;
	/// <summary>
	/// Player and traffic counts are kept apart so the traffic logic can close the gate without
	/// touching the player toll flow.
	/// </summary>
	private int _counter = 0;
	private int _npccounter = 0;

	protected void Start()
	{
		_tw = Gate.GetComponent<TweenRotation>();
	}

	void OnTriggerEnter(Collider col)
	{
		if (!Active) return;

		VehicleInputManager vim = col.attachedRigidbody.GetComponent<VehicleInputManager>();

		if (vim)
		{
			if (_counter == 0)
			{
				// Prices up to 0.01 count as free; for example 0.005 opens at once, while 0.1 asks
				// the game manager.
				if (PriceInAdValue <= 0.01f)
				{
					Open();
				}
				else
				{
					(GameManager.Instance() as CTSGameManager).OnTollGate(true, this);
				}
			}

			++_counter;
		}
        else
        {
			SimpleTraffic st = col.attachedRigidbody.GetComponent<SimpleTraffic>();

			if (st)
			{
				if (_npccounter == 0)
				{
					Open();
				}

				++_npccounter;
			}
        }
	}

	void OnTriggerExit(Collider col)
	{
		if (!Active) return;

		VehicleInputManager vim = col.attachedRigidbody.GetComponent<VehicleInputManager>();

		if (vim)
		{
			--_counter;

			// The exit notice is sent only for gates that sent the entry notice, so the price
			// check matches the one in OnTriggerEnter.
			if (_counter == 0 && PriceInAdValue > 0.01f)
			{
				(GameManager.Instance() as CTSGameManager).OnTollGate(false, this);
			}
		}
        else
        {
			SimpleTraffic st = col.attachedRigidbody.GetComponent<SimpleTraffic>();

			if (st)
			{
				--_npccounter;

				if (_npccounter == 0)
				{
					Close();
				}
			}
		}
	}

	public void Open()
	{
		// The collider is turned off as the opening starts, so vehicles are not blocked by a gate
		// that is still swinging.
		GateCollider.enabled = false;

		_tw.enabled = true;
		_tw.PlayForward();
	}

	public void Close()
	{
		GateCollider.enabled = true;

		_tw.enabled = true;
		_tw.PlayReverse();
	}

	/// <summary>
	/// Resets the counters and gate pose, since exits are missed while disabled.
	/// </summary>
	void OnDisable()
	{
		_counter = 0;
		_npccounter = 0;

		if (_tw)
		{
			_tw.ResetToBeginning();
			_tw.enabled = false;
		}

		Gate.localRotation = Quaternion.identity;

		GateCollider.enabled = true;
	}

	public override object SerializeCustom()
	{
		// Order [Ferry, PriceInAdValue, Active] must match the indexes read in DeSerializeCustom.
		return new System.Collections.Generic.List<object>() { Ferry, PriceInAdValue, Active };
	}

	public override void DeSerializeCustom(object custom)
	{
		System.Collections.IList lst = custom as System.Collections.IList;

		// Fewer than three entries, or no list at all, restores the defaults of 0.1, active, not a
		// ferry.
		if (lst != null && lst.Count > 2)
		{
			Ferry = System.Convert.ToBoolean(lst[0]);
			PriceInAdValue = (float)System.Convert.ToDouble(lst[1]);
			Active = System.Convert.ToBoolean(lst[2]);
		}
		else
		{
			PriceInAdValue = 0.1f;
			Active = true;
			Ferry = false;
		}
	}
}
