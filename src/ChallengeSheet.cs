/*
 * Shows the player's standing in the current server challenge. Activation clears the UI and
 * requests /challenge/. OnChallenge fills in the objective, requirements, reward markers and
 * estimated reward, sets the slider target, and starts a one-second countdown and a 60-second
 * reload while the sheet is active. Update slides the slider toward the player's position. A
 * reward from the previous challenge is held until the player confirms its message. Reward markers
 * are pooled between loads, and DeactivateSheet cancels both timers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ChallengeSheet : CTSMenuSheet
{
	public UIWidget MyValue;
	public UILabel MyReward;
	public UILabel MyResult;
	public UILabel CargoName;
	public UILabel VehicleName;
	public UILabel ObjectiveName;
	public UILabel TimeName;
	public UISlider ChallengeSlider;
	public GameObject RewardPrefab;

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		// Reset UI
		ResetUI();

		// Zeroed so Update doesn't keep animating toward an old position before the reply arrives.
		_mypos = 0.0f;
		_myvalue = 0;

		// Make request
		Dictionary<string, object> vars = new Dictionary<string, object>();
		vars.Add("id", _local.ActiveProfile.ID);

		_api.SendRequest("/challenge/", vars, OnChallenge, null);
	}

	/// <summary>
	/// Sends the same request as activation but keeps the UI. The 60-second reload timer calls it.
	/// </summary>
	public void LoadChallenge()
	{
		Dictionary<string, object> vars = new Dictionary<string, object>();
		vars.Add("id", _local.ActiveProfile.ID);

		_api.SendRequest("/challenge/", vars, OnChallenge, null);
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();

		// cancel timers
		if (_remainingTimer)
		{
			_remainingTimer.Cancel();
			_remainingTimer = null;
		}

		if (_reloadTimer != null)
		{
			_reloadTimer.Cancel();
			_reloadTimer = null;
		}
	}

	protected override void Update()
	{
		base.Update();

		// Update position
		if (ChallengeSlider.value != _mypos && _sheetVisible)
		{
			// Moves at 0.5 per second, so a full slider sweep from 0 to 1 takes two seconds.
			ChallengeSlider.value = Mathf.MoveTowards(ChallengeSlider.value, _mypos, Time.deltaTime * 0.5f);
		}
	}

	// Request callback
	void OnChallenge(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			// Markers from the last load are returned to the pool first, so repeated reloads don't
			// stack them.
			ClearRewards();

			// Received reward(s) from last challenge
			if (r.Dict.Contains("reward") && r.Dict.Contains("funds"))
			{
				_funds = SSTools.GetDictInt("funds", r.Dict);
				_reward = SSTools.GetDictInt("reward", r.Dict);

				// When the sheet is not yet visible, OnFadeInCompleted shows the message later
				// from the stored values.
				if (_sheetVisible)
				{
					ShowRewardMessage();
				}
			}
				
			// Display challenge information
			if (r.Dict.Contains("challenge"))
			{
				IDictionary challenge = r.Dict["challenge"] as IDictionary;

				// objective
				ObjectiveName.text = _objective = SSTools.GetDictString("objective", challenge);

				// requirements
				if (challenge.Contains("requirements"))
				{
					string v = string.Empty;
					string c = string.Empty;

					// Vehicle and cargo requirement names are joined with commas, for example
					// "Truck, Van". Entries with other names are ignored, and an empty list shows
					// "All".
					IList reqs = challenge["requirements"] as IList;
					foreach (object o in reqs)
					{
						IDictionary d = o as IDictionary;
						string name = SSTools.GetDictString("name", d);
						if (name == "vehicle")
						{
							if (v.Length > 0)
								v += ", ";
							v += SSTools.GetDictString("friendlyname", d);
						}
						else if (name == "cargo")
						{
							if (c.Length > 0)
								c += ", ";
							c += SSTools.GetDictString("friendlyname", d);
						}
					}

					if (v.Length > 0)
						VehicleName.text = v;
					else
						VehicleName.text = "All";

					if (c.Length > 0)
						CargoName.text = c;
					else
						CargoName.text = "All";
				}
				else
				{
					VehicleName.text = "All";
					CargoName.text = "All";
				}

				// position
				if (challenge.Contains("pos"))
				{
					MyValue.gameObject.SetActive(true);
					_mypos = SSTools.GetDictFloat("pos", challenge);
					// Restarts the slider at 0 so Update animates it up to the new position.
					ChallengeSlider.value = 0.0f;

					// value
					_myvalue = SSTools.GetDictInt("value", challenge);
					MyResult.text = FormatObjective(_myvalue);
				}
				else
				{
					MyValue.gameObject.SetActive(false);
				}

				// rewards
				if (challenge.Contains("rewards"))
				{
					// -1 marks that no reward has been picked yet.
					int curval = -1;
					int cplreward = 0;
					float poscpl = 0.0f;
					float posnext = 1.0f;

					IList rewards = challenge["rewards"] as IList;
					foreach (IList rewardEntry in rewards)
					{
						// Each entry holds a percent position at index 0 and a money amount at
						// index 1. Both are unboxed as long before narrowing, so they must arrive
						// as longs.
						float pos = (int)((long)rewardEntry[0]) / 100.0f;
						// Bounds update only until the first reward at or below the player's
						// position. Later entries only get markers. With entries listed from the
						// highest position down, the last upcoming one seen is the nearest above
						// the player.
						if (poscpl == 0.0f)
						{
							if (_mypos < pos) // upcoming reward
							{
								curval = (int)((long)rewardEntry[1]);
								posnext = pos;
							}
							else // completed
							{
								cplreward = (int)((long)rewardEntry[1]);
								poscpl = pos;

								// If nothing upcoming was seen, both ends of the interpolation
								// equal the completed amount.
								if (curval == -1)
									curval = cplreward;
							}
						}

						AddReward(rewardEntry);
					}

					// Interpolates between the completed and upcoming reward. For example, 100 at
					// 0.2 and 300 at 0.6 with the player at 0.4 gives $200; a completed top reward
					// at 1.0 has nothing above it and is given whole.
					int reward = Mathf.RoundToInt(Mathf.Lerp(cplreward, curval, posnext > poscpl ? (_mypos - poscpl) / (posnext - poscpl) : 1.0f));
					MyReward.text = "$" + reward.ToString();
				}

				// remaining
				if (challenge.Contains("remaining"))
				{
					_remaining = SSTools.GetDictInt("remaining", challenge);

					TimeName.text = SSTools.FormatTime(_remaining);

					// time handler
					if (_remainingTimer != null)
					{
						_remainingTimer.Cancel();
						_remainingTimer = null;
					}

					// A reply that comes after the sheet was left starts no timer.
					if (_manager.ActiveSheet == this)
						_remainingTimer = vp_Timer.In(1.0f, OnRemainingTick, 1);
				}
				else
				{
					TimeName.text = "-";
				}

				// Reload challenge after 60 seconds, while the sheet is shown
				if (_manager.ActiveSheet == this)
					_reloadTimer = vp_Timer.In(60.0f, LoadChallenge, 1);
			}
			else // no challenge
			{
				ResetUI();
				_manager.Notification.Add("No active challenge - check back later!", true);
			}
		}
	}

	public void OnRemainingTick()
	{
		// Each tick counts down one second and schedules the next tick until the count reaches
		// zero.
		_remaining--;

		if (_remaining > 0)
		{
			TimeName.text = SSTools.FormatTime(_remaining);
			_remainingTimer = vp_Timer.In(1.0f, OnRemainingTick, 1, 0);
		}
		else
		{
			TimeName.text = "-";
			_remainingTimer = null;
		}
	}

	// Helper methods 
	void ShowRewardMessage()
	{
		if (_reward > 0)
		{
			// Funds are applied only when the message callback runs. The values are then zeroed,
			// so a confirmed reward is not shown again.
			MessageManager.Instance.AddMessage("Your previous challenge reward(s): $" + _reward.ToString(), "Info",
				() =>
				{
					_local.Funds = _funds;
					UpdateFunds();

					_funds = 0;
					_reward = 0;
				}, null);
		}
	}

	// Event handlers
	public override void OnFadeInCompleted()
	{
		base.OnFadeInCompleted();

		ShowRewardMessage();
	}

	void ResetUI()
	{
		MyValue.gameObject.SetActive(false);
		CargoName.text = "-";
		VehicleName.text = "-";
		ObjectiveName.text = "-";
		TimeName.text = "-";
		
		ClearRewards();
	}

	void AddReward(IList lst)
	{
		int pos = (int)((long)lst[0]);
		int money = (int)((long)lst[1]);
		// Index 4 holds the objective value shown under the marker.
		int value = (int)((long)lst[4]);

		// Get the mapped position (reward position to screen position)
		float f = pos / 100.0f;

		// Instantiate new label
		int len = Mathf.RoundToInt(ChallengeSlider.GetComponent<UIWidget>().localSize.y - 8.0f);
		GameObject go = GetRewardObject();
		go.transform.parent = ChallengeSlider.cachedTransform;
		go.transform.localScale = Vector3.one; // prefab might be different, depending on parent
		go.transform.localPosition = new Vector3(0.0f, Mathf.RoundToInt(len * f), 0.0f);

		// set money
		WidgetHelper helper = go.GetComponent<WidgetHelper>();
		(helper.Widgets[0] as UILabel).text = "$" + money.ToString();
	
		// Only set the position value on the label if we haven't passed or are close to it
		if (Mathf.Abs(_mypos - f) < 0.1f)
		{
			(helper.Widgets[1] as UILabel).text = string.Empty;
		}
		else
		{
			(helper.Widgets[1] as UILabel).text = FormatObjective(value);
		}

		_activeRewards.Add(go);
	}
	
	/// <summary>
	/// Reuses a pooled marker when one is available; otherwise it instantiates RewardPrefab.
	/// </summary>
	GameObject GetRewardObject()
	{
		if (_rewardCache.size > 0)
		{
			GameObject go = _rewardCache.Pop();
			go.SetActive(true);
			return go;
		}
		else
		{
			return Instantiate(RewardPrefab);
		}
	}

	void ClearRewards()
	{
		foreach (GameObject go in _activeRewards)
		{
			// Detached and deactivated so ClearRewards can hand it back out later.
			go.transform.parent = null;
			go.SetActive(false);
			_rewardCache.Add(go);
		}

		_activeRewards.Clear();
	}

	string FormatObjective(int val)
	{
		if (_objective == "weight")
		{
			// Integer division truncates, so 2500 shows as "2t".
			return (val / 1000).ToString() + "t";
		}
		else if (_objective == "distance")
		{
			return val.ToString() + " km";
		}
		else if (_objective == "jobs")
		{
			return val.ToString() + " jobs";
		}
		else
		{
			return val.ToString();
		}
	}

	public override void OnPrevButton()
	{
		base.OnPrevButton();
	}

	// Instance vars
	string _objective;
	int _myvalue = 0;
	float _mypos = 0.0f;
	int _remaining;
	int _reward;
	int _funds;
	vp_Timer _remainingTimer;
	vp_Timer _reloadTimer;
	BetterList<GameObject> _rewardCache = new BetterList<GameObject>();
	BetterList<GameObject> _activeRewards = new BetterList<GameObject>();
}
