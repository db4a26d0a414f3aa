/*
 * Runs the welcome menu sheet: it signs the active profile in with the server, shows the fuel
 * gauge, and sends the menu buttons on to other sheets. On the first fade-in, a profile not yet
 * saved goes through SaveProfile, whose callback always calls Introduce; a saved profile calls
 * Introduce directly. IntroduceCallback copies the server's funds, jobs, items, vehicles and
 * purchases into local state, and fetches the server save when the save keys differ. _saveState
 * holds a snapshot of the save string, so a later change clears ServerSaved and OnStartGame
 * uploads the save again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class WelcomeSheet : CTSMenuSheet
{
	/// <summary>
	/// Static, so the value lasts across instances of this sheet for the whole run; only the first
	/// fade-in takes the first-time path.
	/// </summary>
	public static bool		gbFirstTime			= true;

	public override void ActivateSheet()
    {
		// The base sheet is activated before the labels and tween are set up.
		base.ActivateSheet();

		UpdateFuelUI(_data.GetVehicle(_local.VehicleID));

		Version.text = CTSGlobals.VERSION;

		// Sampling at time 0 puts the challenge tween back at its start; it stays off until an
		// introduce reply contains a "challenge" key.
		ChallengeTween.Sample(0.0f, true);
		ChallengeTween.enabled = false;
	}

	public override void OnFadeInStarted()
	{
		if(gbFirstTime)
		{
			gbFirstTime = false;

			// The first snapshot is taken before any server exchange, so later fade-ins can
			// compare against it.
			_saveState = _local.GetSaveForServer(_data);

			if(!_local.ActiveProfile.Saved)
			{
				SaveProfile(_local.ActiveProfile);
			}
			else
			{
				Introduce();
			}
		}
		else
		{
			// When offline, every later fade-in retries the introduce request.
			if(!_local.Online)
			{
				Introduce();
			}

			if(_local.ServerSaved)
			{
				string save = _local.GetSaveForServer(_data);

				// If the save changed since the last snapshot, ServerSaved is cleared, so the next
				// OnStartGame uploads it again.
				if(save != _saveState)
				{
					_local.ServerSaved = false;
					_saveState = save;
				}
			}
		}
	}

	/// <summary>
	/// Follows the same flow as the introduce path. A success reply saves or introduces the profile
	/// and shows its newline-separated notes, or "Connected to server!" when it has none. An "HTTP
	/// Error" failure shows no notification.
	/// </summary>
	private void OnInfoCompleted(APIResponse r)
	{
		if(r.IsResponseSuccess())
		{
			if(!_local.ActiveProfile.Saved)
			{
				SaveProfile(_local.ActiveProfile);
			}
			else
			{
				Introduce();
			}

			string msg = r.Data as string;

			if(!string.IsNullOrEmpty(msg))
			{
				string[] notes = msg.Split('\n');

				foreach(string note in notes)
				{
					_manager.Notification.Add(note, true);
				}
			}
			else
			{
				_manager.Notification.Add("Connected to server!", true);
			}
		}
		else
		{
			if(r.Error != "HTTP Error")
			{
				_manager.Notification.Add(r.Error, true);
			}
		}
	}

	public void OnProfileChange()
	{
		// The animation plays only when the manager accepts the switch to this sheet.
		if(_manager.ActivateSheet(ProfileSheet, false, ProfileAnim.animationDuration))
		{
			ProfileAnim.PlayForward();
		}
	}
	
	public void OnOptions()
	{
		if(_manager.ActivateSheet(OptionsSheet, false, OptionsAnim.animationDuration))
		{
			OptionsAnim.PlayForward();
		}
	}

	public void OnShop()
	{
		if(!CTSGlobals.BillerReady)
		{
			_manager.Notification.Add("Shop not ready, try again later!", true);

			return;
		}

		if(_manager.ActivateSheet(ShopSheet, false, ShopAnim.animationDuration))
		{
			// Seek(0) restarts the shop camera path from its start before playing it forward.
			ShopAnim.Seek(0.0f);
			ShopAnim.PlayForward();
		}
	}
	
	public void OnGarage()
	{
		if(_manager.ActivateSheet(Garage, false, GarageAnim.animationDuration))
		{
			GarageAnim.PlayForward();

			// The snapshot is taken when the garage opens, so a change made there is caught on the
			// next fade-in.
			_saveState = _local.GetSaveForServer(_data);
		}
	}

	public void OnChallenge()
	{
		if(_manager.ActivateSheet(ChallengeSheet, false, ChallengeAnim.animationDuration))
		{
			ChallengeAnim.PlayForward();
		}
	}

	public void OnStartGame()
	{
		// A negative VehicleID means no vehicle is selected.
		if(_local.VehicleID < 0)
		{
			_manager.Notification.Add("Please select a vehicle!", true);

			return;
		}

		if(_local.ServerSaved == false)
		{
			// The flag is set before the upload, and the request has no callback, so a failed
			// upload still leaves the save marked as uploaded.
			_local.ServerSaved = true;

			string save = _local.GetSaveForServer(_data);

			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("save", save);
			// The serial is derived from the save text, the profile's SaveKey and the API's
			// Offset, and is sent alongside the save.
			dict.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
			dict.Add("id", _local.ActiveProfile.ID);

			_api.SendRequest("/putsave/", dict, null, null);
		}

		// A profile with zero jobs is sent to the controls sheet instead of loading the level.
		if(_local.Jobs == 0)
		{
			_manager.ActivateSheet(Controls, true, 0.0f);
		}
		else
		{
			NGUITools.PlaySound(StartEngine, 0.5f);

			CTSGlobals.NextLevelName = "IW_World";
			_manager.ActivateSheet(Loadlevel, false, 0.0f);
		}  
	}

	public void OnExitGame()
	{
		if(_manager.ActivateSheet(ExitGame, false, 0.0f))
		{
		}
	}

	/// <summary>
	/// Sends the profile identity and device details to /introduce/; IntroduceCallback handles the
	/// reply. ResetDux is called on the API before the request.
	/// </summary>
	private void Introduce()
	{
		Dictionary<string, object> parms = new Dictionary<string, object>();
		parms.Add("id", _local.ActiveProfile.ID);
		parms.Add("uniqueid", _local.ActiveProfile.UniqueId);
		parms.Add("device", _local.DeviceID);
		parms.Add("description", SSTools.GetDeviceDescription());
		parms.Add("worldid", CTSGlobals.WorldId);
		parms.Add("platform", 0);

		_api.ResetDux();
		_api.SendRequest("/introduce/", parms, IntroduceCallback, null);
	}

	private void IntroduceCallback(APIResponse r)
	{
		// The flag is set before the result is checked, so it is true after any reply, including a
		// failed one.
		_introDone = true;

		if(r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			_local.Jobs = SSTools.GetDictInt("jobs", r.Dict);
			_local.FuelPrice = SSTools.GetDictFloat("fuelprice", r.Dict);
			_local.AdValue = SSTools.GetDictInt("advalue", r.Dict);
			_local.Token = SSTools.GetDictString("token", r.Dict);
			_local.ActiveProfile.StatSerial = SSTools.GetDictInt("statserial", r.Dict);
			_local.ActiveProfile.Secure = SSTools.GetDictBool("secure", r.Dict);
			_local.TimeOfDay = SSTools.GetDictFloat("timeofday", r.Dict);
			_local.DayLength = SSTools.GetDictInt("daylength", r.Dict);
			// Records the real time at which the server's time of day arrived.
			_local.TimeStart = Time.realtimeSinceStartup;

			string key = SSTools.GetDictString("savekey", r.Dict);

			// A save key that differs from the local one triggers a /getsave/ request, handled in
			// GetSaveCallback.
			if(key != _local.ActiveProfile.SaveKey)
			{
				CheckServerSaveGame();
			}

			bool updateItems = false;

			if(r.Dict.Contains("items"))
			{
				// The server item list replaces the local items completely rather than being
				// merged.
				_local.ClearItems();

				IList itemArr = r.Dict["items"] as IList;

				foreach(object o in itemArr)
				{
					// Numbers in the reply are boxed as long. A boxed long has to be unboxed as
					// long before it can be narrowed to int; a direct (int) cast would throw.
					int itemID = (int)(long)o;

					_local.AddItem(itemID);
				}

				updateItems = _data.UpdateActiveItems();
			}

			if(r.Dict.Contains("vehicles"))
			{
				bool hasVehicle = false;

				IList vehicleArr = r.Dict["vehicles"] as IList;

				VehicleProperties tmpProp = null;

				foreach(object o in vehicleArr)
				{
					// Each vehicle entry is a list of [id, jobs, mileage].
					IList element = o as IList;

					int vehicleID = (int)(long)element[0];
					int jobs = (int)(long)element[1];
					int mileage = (int)(long)element[2];

					VehicleProperties prop = _data.GetVehicle(vehicleID);

					if(vehicleID == _local.VehicleID)
					{
						hasVehicle = true;
					}

					prop.Owned = true;
					prop.Jobs = jobs;
					prop.Mileage = mileage;

					// The first listed vehicle is kept as a fallback in case the selected vehicle
					// is not among the owned ones.
					if(tmpProp == null)
					{
						tmpProp = prop;
					}
				}

				// If the selected vehicle is not owned, the first owned one is selected, spawned
				// and saved. Otherwise a change in active items only resets the garage properties.
				// Without a "vehicles" key, neither step runs.
				if(!hasVehicle && tmpProp != null)
				{
					_local.VehicleID = tmpProp.ID;
					_local.Jobs = tmpProp.Jobs;

					Garage.SpawnVehicle(_local.VehicleID);

					_local.Save(_data);
				}
				else if(updateItems)
				{
					Garage.ResetProperties();

					_local.Save(_data);
				}
			}

			// Both purchase lists are cleared before being refilled, so a reply without the key
			// leaves them empty.
			_local.ClearIap();

			if(r.Dict.Contains("iap"))
			{
				IList iapArr = r.Dict["iap"] as IList;

				foreach(string sku in iapArr)
				{
					_local.AddIap(sku);
				}
			}

			_local.ClearFreeIap();

			if(r.Dict.Contains("freeiap"))
			{
				IList iapArr = r.Dict["freeiap"] as IList;

				foreach(string sku in iapArr)
				{
					_local.AddFreeIap(sku);
				}
			}

			if(r.Dict.Contains("info"))
			{
				string msg = SSTools.GetDictString("info", r.Dict);

				if(!string.IsNullOrEmpty(msg))
				{
					string[] notes = msg.Split('\n');

					foreach(string note in notes)
					{
						_manager.Notification.Add(note, true);
					}
				}
			}
			else
			{
				_manager.Notification.Add("Connected to server!", true);
			}

			if(r.Dict.Contains("challenge"))
			{
				ChallengeTween.enabled = true;
			}

			UpdateFunds();
			UpdateFuelUI(_data.GetVehicle(_local.VehicleID));

			// The rating prompt appears once the profile has at least 5 jobs and has not rated
			// yet. Declining marks it rated, so the prompt does not return.
			if(!_local.Rated && _local.Jobs >= 5)
			{
				Rate.Show
				(
					_local.AdValue,

					OnRateOk,

					() =>
					{
						_local.Rated = true;
						_local.Save(_data);
                    }
				);
			}
		}
		else if(r.Error == "errNoAccess")
		{
			_manager.Notification.Add("Profile authentication failed, damaged local save!", true);

			// Clearing the ID to -1 and the unique id makes the next SaveProfile send only device
			// details, which registers a new profile.
			_local.ActiveProfile.ID = -1;
			_local.ActiveProfile.UniqueId = null;
			_local.ActiveProfile.Name = null;

			SaveProfile(_local.ActiveProfile);
		}
		else if(r.Error == "errNoProfile")
		{
			_manager.Notification.Add("Profile does not exist!", true);

			_local.ActiveProfile.ID = -1;
			_local.ActiveProfile.UniqueId = null;
			_local.ActiveProfile.Name = null;

			SaveProfile(_local.ActiveProfile);
		}
		else if(r.Error == "errNoAccess")
		{
			_manager.Notification.Add("No access to this profile!", true);

			_local.ActiveProfile.ID = -1;
			_local.ActiveProfile.UniqueId = null;
			_local.ActiveProfile.Name = null;

			SaveProfile(_local.ActiveProfile);
		}
		else
		{
			// An "HTTP Error" failure is not reported here.
			if(r.Error == "HTTP Error")
			{
				return;
			}
			_manager.Notification.Add("Unable to authenticate profile!", true);
		}
	}

	private void SaveProfile(Profile pro)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		
		// Example: after an authentication reset (ID -1, UniqueId null), only the description and
		// device are sent.
		if(!string.IsNullOrEmpty(pro.UniqueId))
		{
			dict.Add("uniqueid", pro.UniqueId);
		}

		dict.Add("description", SSTools.GetDeviceDescription());
		dict.Add("device", _local.DeviceID);

		if(pro.ID >= 0)
		{
			dict.Add("name", pro.Name);
			dict.Add("id", pro.ID);
		}
		
		_api.SendRequest("/save/", dict, SaveProfileCallback, null);
	}

	/// <summary>
	/// Every branch ends in Introduce, so the sign-in continues even after an unknown error. The
	/// name-taken, no-access and no-password branches take the id, name and unique id the server
	/// returned and mark the profile saved, but they leave SaveKey unchanged.
	/// </summary>
	private void SaveProfileCallback(APIResponse r)
	{
		if(r.IsResponseSuccess())
		{
			_local.ActiveProfile.Saved = true;
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r.Dict);

			_local.Save(_data);

			_manager.Notification.Add("Saved", false);
		}
		else if(r.Error == "errNameNotAvailable")
		{
			_manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);

			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Saved = true;

			_local.Save(_data);
		}
		else if(r.Error == "errNoAccess")
		{
			_manager.Notification.Add("Profile not available!", true);

			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Saved = true;

			_local.Save(_data);
		}
		else if(r.Error == "errNoPassword")
		{
			_manager.Notification.Add("Enter password for profile!", true);

			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Saved = true;

			_local.Save(_data);
		}
		else
		{
			_manager.Notification.Add(r.Error, true);
		}

		Introduce();
	}

	private void CheckServerSaveGame()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("id", _local.ActiveProfile.ID);
		dict.Add("device", _local.DeviceID);
		dict.Add("savekey", _local.ActiveProfile.SaveKey);

		_api.SendRequest("/getsave/", dict, GetSaveCallback, null);
	}

	private void GetSaveCallback(APIResponse r)
	{
		if(r.IsResponseSuccess())
		{
			// The server's save key is stored whether or not a save comes back, so the same key
			// will not trigger another fetch on the next introduce.
			_local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r.Dict);

			int flags = SSTools.GetDictInt("flags", r.Dict);

			if(r.Dict.Contains("save") && !string.IsNullOrEmpty(r.Dict["save"] as string))
			{
				// A loaded server save is written locally and its vehicle respawned; a save that
				// fails to load leaves local state as it was.
				if(_local.LoadServerSave(r.Dict, _data, _api.Offset))
				{
					_local.Save(_data);

					_manager.Notification.Add("Server save game loaded!", false);

					Garage.SpawnVehicle(_local.VehicleID);
				}
				else
				{
					_manager.Notification.Add("Unable to load server save game!", false);
				}
			}
		}
		else if(r.Error == "errNoAccess")
		{
			_manager.Notification.Add("Unable to access server save game", true);
		}
	}
	
	private void UpdateFuelUI(VehicleProperties vp)
	{
		if(vp == null)
		{
			return;
		}

		EngineProperties ep = vp.GetEngine(vp.ActiveEngine);

		// Example: Fuel 30 in a 40 tank gives 75, shown in dark green; Fuel 12 gives 30, shown in
		// yellow; Fuel 5 gives 13, shown in red.
		int perc = Mathf.RoundToInt((vp.Fuel * 100) / ep.Tank);

		// The cap applies only to the label text, not to the fill amount.
		if(perc > 100)
		{
			perc = 100;
		}

		FuelLevel.text = perc.ToString() + "%";

		if(perc >= 50)
		{
			FuelLevel.color = SSTools.darkgreen;
			FuelFace.color = SSTools.darkgreen;
		}
		else if(perc >= 30)
		{
			FuelLevel.color = Color.yellow;
			FuelFace.color = Color.yellow;
		}
		else if(perc >= 15)
		{
			FuelLevel.color = SSTools.orange;
			FuelFace.color = SSTools.orange;
		}
		else
		{
			FuelLevel.color = Color.red;
			FuelFace.color = Color.red;
		}

		FuelFace.fillAmount = vp.Fuel / ep.Tank;
	}

	public void OnBuyFuel()
	{
		VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
		// With no vehicle selected there is no tank to fill, as for the gauge.
		if(vp == null)
		{
			return;
		}
		EngineProperties ep = vp.GetEngine(vp.ActiveEngine);

		// The dialog receives the tank size, the current fuel, the price and the reward state. It
		// calls back with the chosen amount for a funds purchase or a rewarded-video purchase.
		BuyFuel.Show
		(
			ep.Tank,
			vp.Fuel,
			_local.FuelPrice,
			_local.AdValue,
			_local.Ads.IsRewardedVideoReady(),

			OnBuyFuelCallback,
			OnAdFuelCallback,
			OnCancelFuelCallback
		);
	}

	private void DoBuyFuel(bool funds, int amount)
	{
		Dictionary<string, object> parms = new Dictionary<string, object>();
		parms.Add("id", _local.ActiveProfile.ID);
		parms.Add("vehicleid", _local.VehicleID);
		// funds is true for a purchase paid with money and false for one granted after a rewarded
		// video.
		parms.Add("funds", funds);
		parms.Add("amount", amount);

		_api.SendRequest
		(
			"/buyfuel/", parms, OnBuyFuelComplete, null
		);
	}

	private void OnBuyFuelCallback(object args)
	{
		// args carries the chosen amount boxed as an int.
		DoBuyFuel(true, (int)args);
	}

	private void OnAdFuelCallback(object args)
	{
		// The fuel request is sent only from the completion callback of the rewarded video.
		_local.Ads.ShowRewardedVideo
		(
			() =>
			{
				DoBuyFuel(false, (int)args);
			}
		);
	}

	private void OnCancelFuelCallback()
	{
	}

	private void OnBuyFuelComplete(APIResponse r)
	{
		if(r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int amount = SSTools.GetDictInt("amount", r.Dict);

			VehicleProperties vp = _data.GetVehicle(_local.VehicleID);			
			// The server amount is divided by 1000: a returned 2500 adds 2.5 to Fuel.
			vp.Fuel += amount / 1000.0f;

			_manager.Notification.Add("Fuel added!", true);

			UpdateFuelUI(vp);
			UpdateFunds();

			_local.Save(_data);
		}
		else if(r.Error == "errNoProfile" || r.Error == "errNoProfileLoaded")
		{
			_manager.Notification.Add("Profile error, please restart the game!", true);
		}
		else if(r.Error == "errNoFunds")
		{
			_manager.Notification.Add("Not enough money!", true);
		}
		else
		{
			_manager.Notification.Add(r.Error, true);
		}
	}
	
	private void OnRateOk()
	{
		Dictionary<string, object> parms = new Dictionary<string, object>();
		parms.Add("id", _local.ActiveProfile.ID);
		parms.Add("token", _local.Token);

		_api.SendRequest
		(
			"/rate/",
			parms,
			
			(APIResponse r) =>
			{
				// A successful rating opens the store page, takes the updated funds from the reply
				// and marks the profile rated.
				if(r.IsResponseSuccess())
				{
					StaticInterop.CallShowDetailStorePage();

					_local.Funds = SSTools.GetDictInt("funds", r.Dict);
					UpdateFunds();

					_local.Rated = true;
					_local.Save(_data);
				}
				else if(r.Error == "errRated")
				{
					_local.Rated = true;
					_local.Save(_data);
				}
				else
				{
					_manager.Notification.Add(r.Error, true);
				}
			},

			null
		);
	}

	public void OnFacebook()
	{
		StaticInterop.CallOpenFacebookProfile();
	}

	public UILabel		FuelLevel;
	public UIButton		FuelBtn;
	public UISprite		FuelFace;

	public MenuSheet		ProfileSheet;
	public CameraPathAnimator		ProfileAnim;
	public MenuSheet		OptionsSheet;
	public CameraPathAnimator		OptionsAnim;
	public MenuSheet		ShopSheet;
	public CameraPathAnimator		ShopAnim;
	public GarageSheet		Garage;
	public CameraPathAnimator		GarageAnim;
	public MenuSheet		ChallengeSheet;
	public CameraPathAnimator		ChallengeAnim;
	public TweenColor		ChallengeTween;
	public SelectSaveSheet		SelectSave;
	public MenuSheet		Loadlevel;
	public ExitGameSheet	ExitGame;

	public AudioClip		StartEngine;

	public BuyFuelUI		BuyFuel;

	public MessageUI		Message;

	public RateUI			Rate;
	
	public ControlsSheet		Controls;

	public UILabel			Version;

	private bool			_introDone			= false;
	/// <summary>
	/// The last save string taken from GetSaveForServer, compared on fade-in to detect changes
	/// since then.
	/// </summary>
	private string			_saveState			= null;
}
