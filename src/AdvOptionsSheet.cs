/*
 * Shows the advanced options and writes changes into the local settings. Steering sensitivity is
 * stored in the range 0 to 2 and shown on a 0 to 1 slider. Cargo weight maps one to one. Each
 * button steps its mode in a fixed cycle, updates its icon and posts a notification. Every change
 * sets _changed. OnPrevButton saves the settings and applies the shadow mode to MainLight only
 * when something changed.
 */
using UnityEngine;

public class AdvOptionsSheet : MenuSheet
{
	public UISlider SteeringSensitivity;
	public UILabel SensitivityLbl;
	public UISlider CargoWeight;
	public UILabel CargoWeightLbl;
	public UIButton DayNightBtn;
	public UIButton RainBtn;
	public UIButton ShadowsBtn;
	public UIButton MirrorsBtn;
	public Light MainLight;

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();

		// Sensitivity
		SteeringSensitivity.value = _local.SSensitivity / 2.0f;
		SensitivityLbl.text = (_local.SSensitivity * 100.0f).ToString("N") + "%";

		// Cargo Coef
		CargoWeight.value = _local.CargoCoef;
		CargoWeightLbl.text = (_local.CargoCoef * 100.0f).ToString("N") + "%";

		// Daynight icon
		SetDayNightIcon(_local.DayNightType);

		// Rain Icon
		SetRainIcon(_local.RainMode);

		// Shadow Icon
		SetShadowIcon(_local.ShadowMode);

		// Mirrors Icon
		SetMirrorIcon(_local.MirrorMode);

		// Cleared after the controls are filled in, so opening the sheet alone never triggers a
		// save.
		_changed = false;
	}

	// Event handlers
	public void OnSensitivityChanged()
	{
		// UIProgressBar.current is the slider that fired this event. Its 0 to 1 value doubles into
		// the stored 0 to 2 range.
		float val = UIProgressBar.current.value;
		SensitivityLbl.text = (val * 200.0f).ToString("N") + "%";
		_local.SSensitivity = val * 2.0f;
		_changed = true;
	}

	public void OnCargoCoefChanged()
	{
		float val = UIProgressBar.current.value;
		CargoWeightLbl.text = (val * 100.0f).ToString("N") + "%";
		_local.CargoCoef = val;
		_changed = true;
	}

	public override void OnPrevButton()
	{
		// Save prefs
		if (_changed)
		{
			// Only the shadow setting is applied to the scene here. The other modes are just
			// saved, and leaving without changes saves nothing.
			MainLight.shadows = _local.IsShadows() ? LightShadows.Soft : LightShadows.None;
			_local.Save(_data);
		}

		base.OnPrevButton();
	}

	public void OnDayNightButton()
	{
		_changed = true;

		_local.DayNightType++;
		// Cycles 0, 1, 2, 0. The icon and notification below follow the new value.
		_local.DayNightType = _local.DayNightType % 3;
		SetDayNightIcon(_local.DayNightType);

		if (_local.DayNightType == 0)
		{
			_manager.Notification.Add("Dynamic day/night cycle", false);
		}
		else if (_local.DayNightType == 1)
		{
			_manager.Notification.Add("Always day", false);
		}
		else if (_local.DayNightType == 2)
		{
			_manager.Notification.Add("Always night", false);
		}
	}

	public void OnRainButton()
	{
		_changed = true;

		_local.RainMode++;
		// Rain has two states, so it toggles between 0 and 1.
		_local.RainMode = _local.RainMode % 2;
		SetRainIcon(_local.RainMode);

		if (_local.RainMode == 0)
		{
			_manager.Notification.Add("Dynamic rain & snow", false);
		}
		else if (_local.RainMode == 1)
		{
			_manager.Notification.Add("No rain & no snow", false);
		}
	}

	/// <summary>
	/// A value outside 0 to 2 leaves the current sprite unchanged. The same holds for the other
	/// icon setters.
	/// </summary>
	void SetDayNightIcon(int type)
	{
		if (type == 0)
		{
			DayNightBtn.normalSprite = "Time_Auto";
		}
		else if (type == 1)
		{
			DayNightBtn.normalSprite = "Time_Day";
		}
		else if (type == 2)
		{
			DayNightBtn.normalSprite = "Time_Night";
		}
	}

	void SetRainIcon(int type)
	{
		if (type == 0)
		{
			RainBtn.normalSprite = "Rain_Button";
		}
		else if (type == 1)
		{
			RainBtn.normalSprite = "Clouds_Button";
		}
	}

	void SetShadowIcon(int type)
	{
		if (type == 0)
		{
			ShadowsBtn.normalSprite = "Default_Shadows";
		}
		else if (type == 1)
		{
			ShadowsBtn.normalSprite = "Shadows_On";
		}
		else if (type == 2)
		{
			ShadowsBtn.normalSprite = "Shadows_Off";
		}
	}

	void SetMirrorIcon(int type)
	{
		if (type == 0)
		{
			MirrorsBtn.normalSprite = "Default_Mirrors";
		}
		else if (type == 1)
		{
			MirrorsBtn.normalSprite = "Mirrors_On";
		}
		else if (type == 2)
		{
			MirrorsBtn.normalSprite = "Mirrors_Off";
		}
	}

	public void OnShadowButton()
	{
		_changed = true;

		_local.ShadowMode++;
		// Cycles 0, 1, 2, 0, the same as the mirror mode below.
		_local.ShadowMode = _local.ShadowMode % 3;
		SetShadowIcon(_local.ShadowMode);
		
		if (_local.ShadowMode == 0)
		{
			_manager.Notification.Add("Default Shadows", false);
		}
		else if (_local.ShadowMode == 1)
		{
			_manager.Notification.Add("Force Shadows On", false);
		}
		else if (_local.ShadowMode == 2)
		{
			_manager.Notification.Add("Force Shadows Off", false);
		}
	}

	public void OnMirrorsButton()
	{
		_changed = true;

		_local.MirrorMode++;
		_local.MirrorMode = _local.MirrorMode % 3;
		SetMirrorIcon(_local.MirrorMode);
		
		if (_local.MirrorMode == 0)
		{
			_manager.Notification.Add("Default Mirrors", false);
		}
		else if (_local.MirrorMode == 1)
		{
			_manager.Notification.Add("Force Mirrors On", false);
		}
		else if (_local.MirrorMode == 2)
		{
			_manager.Notification.Add("Force Mirrors Off", false);
		}
	}

	bool _changed;
}
