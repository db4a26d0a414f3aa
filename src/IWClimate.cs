/*
 * Drives a day and night cycle, plus weather, over the sun light, ambient light, fog, skybox tint
 * and camera far clip. Awake links DayClimate into a ring of keyframes, and SetTime picks the pair
 * of keyframes around the start time. OnTime then reschedules itself every second, advances a 0–1
 * clock and calls SetClimate, which blends that pair into _current. Rain or snow is layered on top
 * by blending toward RainData or SnowData, starting from a snapshot taken when the weather
 * changes. Night and snow overwrite material contents in place through the MaterialMap lists.
 */
using UnityEngine;

[System.Serializable]
public class MaterialMap {
	public Material Target;
	public Material Active;
	public Material Inactive;
}

[System.Serializable]
public class IWClimateData {
	public string name;
	public float time;

	public float SunIntensity;
	public Color SunColor;
	public Vector3 SunAngle = new Vector3(50, -30, 0);

	public Color FogColor;
	public float FogStart;
	public float FogEnd;
	public Color AmbientColor;
	public Color SkyColor;

	public float CameraFarClip;

	private IWClimateData _next;
	public IWClimateData Next {
		get { return _next; }
		set { _next = value; }
	}

	private IWClimateData _prev;
	public IWClimateData Prev
	{
		get { return _prev; }
		set { _prev = value; }
	}

	public override string ToString() {
		return string.Format("[IWClimateData: {0}]",name);
	}

	/// <summary>
	/// Copies every field except the ring links, so a snapshot taken with it stays out of the
	/// DayClimate ring.
	/// </summary>
	public void Set(IWClimateData cd) {
		name = cd.name;
		time = cd.time;
		SunIntensity = cd.SunIntensity;
		SunColor = cd.SunColor;
		SunAngle = cd.SunAngle;
		FogColor = cd.FogColor;
		FogStart = cd.FogStart;
		FogEnd = cd.FogEnd;
		AmbientColor = cd.AmbientColor;
		SkyColor = cd.SkyColor;
		CameraFarClip = cd.CameraFarClip;
	}
}

public class IWClimate : MonoBehaviour
{
	public Light SunLight;
	public Camera MainCam;
	public IWClimateData[] DayClimate;
	public IWClimateData RainData;
	public IWClimateData SnowData;
	public float TimeOfDay;

	public MaterialMap[] NightMatMaps;
	public MaterialMap[] SnowMatMaps;
	
	public float SunriseTime = 0.25f;
	public float SunsetTime = 0.75f;
	public bool CanRain = true;
	public float RainTransitionTime = 5;

	/// <summary>
	/// Each one-second tick adds 1/DayLength to the 0–1 clock, multiplied by DaySpeed outside
	/// night. With 1200 and DaySpeed 1 a full cycle takes 20 minutes.
	/// </summary>
	public float DayLength = 1200;
	public float DaySpeed = 1;
	public float StartTime = 0.25f;
	
	private static IWClimate __inst;
	public static IWClimate Instance { 
		get { return __inst; } 
	}

	private Material _sky;

	private float _dayStartTime;
	private float _time;

	private IWClimateData _current = new IWClimateData();
	private IWClimateData _from;
	private IWClimateData _to;

	private bool _night = false;
	/// <summary>
	/// Night covers TimeOfDay from 0.8, through the wrap, to 0.2. _night holds the state last
	/// applied to the materials, so material swaps happen only when this value changes.
	/// </summary>
	public bool Night {
		get {
			return TimeOfDay >= 0.8f || TimeOfDay <= 0.2f;	
		}
	}
	
	private bool _israining = false;
	private bool _issnow = false;
	public bool Snow {
		get {
			return _issnow;
		}
	}
	private bool _isOutside = true;
	public bool Outside {
		get {
			return _isOutside;
		}
	}
	private vp_Timer _rainTimer;
	private vp_Timer _timeTimer;
	/// <summary>
	/// Holds the Time.time at which the last weather change began, or 0 once its blend is over.
	/// </summary>
	private float _rainTransition = 0;

	/// <summary>
	/// Holds the look captured when the weather last changed; every weather blend starts from it.
	/// </summary>
	private IWClimateData _transitionData = new IWClimateData();
	private IWClimateData _activeWeatherData;
	private IWClimateData _tempData;

	private SSTools.CallbackArg _onRainStateChanged;
	public SSTools.CallbackArg RainCallback {
		get { return _onRainStateChanged; }
		set { _onRainStateChanged = value; }
	}
	// Use this for initialization
	void Awake () {
		__inst = this;
		// DayClimate needs at least one entry; a single entry becomes its own Next and Prev. The
		// cycle logic expects ascending times, with only the link from last to first going
		// backwards.
		for (int i=1; i<DayClimate.Length; i++) {
			IWClimateData d = DayClimate[i];
			DayClimate[i-1].Next = d;
			d.Prev = DayClimate[i-1];
		}
		DayClimate[DayClimate.Length-1].Next = DayClimate[0];
		DayClimate[0].Prev = DayClimate[DayClimate.Length-1];
		_sky = RenderSettings.skybox;
		SetTime(StartTime);
	}

	void Start() {
		// Trigger reports from IWEffectManager now come here instead of toggling Effects directly.
		IWEffectManager.Instance.SetCallback(OnEffectChanged);
		if (CanRain) {
			_rainTimer = vp_Timer.In(45f+UnityEngine.Random.Range(0f,30f), PrepareWeather, 1, 0);
		}
		_timeTimer = vp_Timer.In(1f,OnTime,1,0);
	}

	void OnTime() {
		// No new tick is scheduled, so a DayLength this large stops the clock.
		if (DayLength >= 100000)
			return;
		float dt = 1f/DayLength;
		if (!Night) dt *= DaySpeed;
		_time += dt;
		// A normal segment advances once _time passes _to.time. The wrapping segment, from last
		// keyframe to first, instead waits for _time to pass 1 and then subtracts 1. With
		// keyframes at 0.25 and 0.75, the 0.75→0.25 segment ends at 1.0, and _time restarts near
		// 0.
		if (_from.time < _to.time) {
			if (_time > _to.time) {
				_from = _to;
				_to = _to.Next;
				Debug.Log(_from.ToString() + " - " + _to.ToString());
			}
		} else if (_time > 1f) {
			_time -= 1f;
			_from = _to;
			_to = _to.Next;
			Debug.Log(_from.ToString() + " - " + _to.ToString());
		}
		TimeOfDay = _time;

		if (Night && !_night) {
			// switch to night materials
			_night = true;
			UpdateNightMaterials(true);
		} 
		if (!Night && _night) {
			_night = false;
			UpdateNightMaterials(false);
		}

		SetClimate(_from,_to);

		_timeTimer = vp_Timer.In(1f,OnTime,1,0);
	}
	
	void SetClimate(IWClimateData from, IWClimateData to) {
		float amt = 1f;
		// This is the blend weight along the segment. From 0.25 to 0.5 with _time at 0.3, it is
		// (0.3-0.25)/0.25 = 0.2. On the wrapping segment the span runs to 1, so _to is reached
		// exactly when _time wraps.
		if (to.time > from.time) {
			amt = (_time-from.time)/(to.time - from.time);
		} else {
			amt = (_time-from.time)/(1-from.time);
		}

		
		Interpolate(from,to,amt,_current);	

		// current is the same object as _current, so the lighting below sees the weather blend
		// written into _current.
		IWClimateData current = _current;
		// Weather
		if (_israining) {
			if (_rainTransition > 0) {
				// Ramps from 0 to 1 over RainTransitionTime seconds and is then halved. The
				// settled weather look is therefore an even mix of the clear climate and the
				// weather preset (amt 0.5).
				amt = (Time.time-_rainTransition) / RainTransitionTime;
				if (amt > 1) {
					_rainTransition = 0;
					amt = 1f;

					// Raining callback
					if (_onRainStateChanged != null) _onRainStateChanged(new object[]{_israining && !_issnow, Outside});

					IWEffectManager.Instance.Effects[1].SetActive(_isOutside && _israining && !_issnow);
					IWEffectManager.Instance.Effects[0].SetActive(_isOutside && _israining && _issnow);
				}
				amt /= 2f;
			} else {
				amt = 0.5f;
			}

			Vector3 sunAngle = _current.SunAngle;	// save original sun angle

			IWClimateData d = Interpolate(_current,_activeWeatherData, amt,_tempData);
			// amt*2 runs from 0 to 1, moving from the snapshot to the weather mix, so a change
			// made mid-blend does not jump.
			Interpolate(_transitionData, d, amt*2f, _current);

			_current.SunAngle = sunAngle;		// restore sun angle (avoid weather-based changes)
			
		} else if (_rainTransition > 0) {
			// Ramps down from 1, and once it drops below 0 the effects switch off and the callback
			// reports the stopped state. On the first tick amt/2 is 0.5, so d is the full weather
			// mix and the weight 1 - amt*2 is 0, which keeps the snapshot.
			amt = 1f - (Time.time - _rainTransition) / RainTransitionTime;
			if (amt < 0) {
				if (_onRainStateChanged != null) _onRainStateChanged(new object[]{_israining, Outside});
				IWEffectManager.Instance.Effects[1].SetActive(false);
				IWEffectManager.Instance.Effects[0].SetActive(false);	
				_rainTransition = 0;
			}			
			amt /= 2f;

			Vector3 sunAngle = _current.SunAngle;	// save original sun angle

			IWClimateData d = Interpolate(_current,_activeWeatherData, amt,_tempData);
			// Blends away from the snapshot taken when the weather stopped, ending at the clear look.
			Interpolate(_transitionData, d, 1f - amt*2f, _current);

			_current.SunAngle = sunAngle;		// restore sun angle (avoid weather-based changes)
		}

		if (current.SunIntensity > 0.05f) {
			SunLight.intensity = current.SunIntensity;
			SunLight.color = current.SunColor;
			SunLight.transform.rotation = Quaternion.Euler(current.SunAngle);
			SunLight.enabled = true;
		} else {
			SunLight.enabled = false;
		}

		RenderSettings.ambientLight = current.AmbientColor;
		
		RenderSettings.fogColor = current.FogColor;
		RenderSettings.fogStartDistance = current.FogStart;
		RenderSettings.fogEndDistance = current.FogEnd;
		
		if (_sky != null) {
			_sky.SetColor("_Color",current.SkyColor);
		}

		MainCam.farClipPlane = current.CameraFarClip;
	}

	IWClimateData Interpolate(IWClimateData from, IWClimateData to, float t, IWClimateData res = null) {
		if (res == null) res = new IWClimateData();
		
		res.AmbientColor = Color.Lerp(from.AmbientColor,to.AmbientColor,t);
		
		res.FogColor = Color.Lerp(from.FogColor,to.FogColor,t);
		res.FogStart = Mathf.Lerp(from.FogStart,to.FogStart,t);
		res.FogEnd = Mathf.Lerp(from.FogEnd,to.FogEnd,t);
		
		res.SkyColor = Color.Lerp(from.SkyColor,to.SkyColor,t);
		
		res.SunIntensity = Mathf.Lerp(from.SunIntensity,to.SunIntensity,t);
		res.SunAngle = Quaternion.Lerp(Quaternion.Euler(from.SunAngle),Quaternion.Euler(to.SunAngle),t).eulerAngles;
		res.SunColor = Color.Lerp(from.SunColor,to.SunColor,t);
		
		res.CameraFarClip = Mathf.Lerp(from.CameraFarClip,to.CameraFarClip,t);

		return res;
	}

	public void SetTime(float t) {
		_time = t;
		
		// find closest climate setting to this time
		IWClimateData c = null;
		// Finds the nearest keyframe by plain distance, with no wrap at 1; on a tie the earlier
		// array entry wins. With keyframes 0.25, 0.5 and 0.75 and t = 0.4, 0.5 is nearest and t is
		// below it, so the segment is 0.25→0.5.
		float close = float.MaxValue;
		for (int i=0; i<DayClimate.Length; i++) {
			IWClimateData d = DayClimate[i];
			if (close > Mathf.Abs(d.time - t)) {
				close = Mathf.Abs(d.time - t);
				c = d;
			}
		}

		if (t >= c.time) {
			_from = c;
			_to = c.Next;
		} else {
			_to = c;
			_from = c.Prev;
		}
		
		TimeOfDay = _time;
		
		if (Night && !_night) {
			// switch to night materials
			_night = true;
			UpdateNightMaterials(true);
		} 
		if (!Night && _night) {
			_night = false;
			UpdateNightMaterials(false);
		}
		
		SetClimate(_from,_to);		
	}

	public void SwitchRain() {
		// Unlike the random roll in PrepareWeather, this flips the weather at once and restarts
		// the blend from the current look.
		_israining = !_israining;
		_rainTransition = Time.time;
		_activeWeatherData = _issnow ? SnowData : RainData;
		_transitionData.Set(_current);
		
		if (_onRainStateChanged != null) _onRainStateChanged(new object[]{_israining && !_issnow, Outside});
	}

	private void PrepareWeather() {
		if (!CanRain) return;
		bool gonnarain =	Random.Range(0,_israining ? 5 : 12) == 0; 	// if it's raining, 20% chance of the rain stopping, otherwise 8.3% chance of starting to rain
		if (gonnarain) {
			if (_israining) {
				_israining = false;
			} else { 
				_israining = true;
				if (_issnow) {
					_activeWeatherData = SnowData;
				} else {
					_activeWeatherData = RainData;
				}
			}
			_rainTransition = Time.time;
			_transitionData.Set(_current);
		}
		// After a change the next roll waits 60–90 seconds; otherwise it waits 45–75.
		_rainTimer = vp_Timer.In((gonnarain?60f:45f)+UnityEngine.Random.Range(0f,30f), PrepareWeather, 1, 0);
	}
	
	public void OnEffectChanged(object arg) {
		object[] o = arg as object[];
		// arg is {effect number, active} from IWEffectManager.ActivateEffect. Effect number 2
		// means snow, and active means outdoors.
		int eff = (int)o[0];
		bool act = (bool)o[1];

		_isOutside = act;
		if (_isOutside) {
			IWEffectManager.Instance.Effects[1].SetActive(_israining && !_issnow);
			IWEffectManager.Instance.Effects[0].SetActive(_israining && _issnow);	
		} else {
			IWEffectManager.Instance.Effects[0].SetActive(false);
			IWEffectManager.Instance.Effects[1].SetActive(false);
		}

		bool issnw = eff == 2;
		if (issnw != _issnow) {
			// Restarting the blend from a snapshot lets ongoing rain fade into snow, or back,
			// instead of switching presets in one frame.
			if (_israining) {
				_rainTransition = Time.time;
				_transitionData.Set(_current);
			}
			_issnow = issnw;
			_activeWeatherData = _issnow ? SnowData : RainData;
			SetSnowWeather(_issnow);
		}
		
		if (_onRainStateChanged != null) _onRainStateChanged(new object[]{_israining && !_issnow, Outside});
	}

	void OnDestroy() {
		if (_rainTimer != null) {
			_rainTimer.Cancel();
			_rainTimer = null;
		}
		if (_timeTimer != null) {
			_timeTimer.Cancel();
			_timeTimer = null;
		}
		if (_night) {
			UpdateNightMaterials(false);
		}
		if (_issnow) {
			SetSnowWeather(false);
		}
		if (_sky) {
			_sky.SetColor("_Color",Color.white);
		}
	}

	void OnApplicationQuit() {
		if (_sky != null) {
			_sky.SetColor("_Color",Color.white);
		}
	}

	void UpdateNightMaterials(bool night) {
		if (NightMatMaps != null && NightMatMaps.Length > 0) {
			foreach (MaterialMap mtl in NightMatMaps) {
				Material m = mtl.Target;
				Material sw = night ? mtl.Active : mtl.Inactive;
				m.shader = sw.shader;
				m.CopyPropertiesFromMaterial(sw);
			}
		}
	}

	void SetSnowWeather(bool snow) {
		if (SnowMatMaps != null && SnowMatMaps.Length > 0) {
			foreach (MaterialMap mtl in SnowMatMaps) {
				Material m = mtl.Target;
				Material sw = snow ? mtl.Active : mtl.Inactive;
				m.shader = sw.shader;
				m.CopyPropertiesFromMaterial(sw);
			}
		}
	}
	
	/// <summary>
	/// Sets the flags without touching the effects or starting a blend. Snow materials are applied
	/// only when snow is on.
	/// </summary>
	public void SetState(bool snow, bool outside) {
		_isOutside = outside;
		_issnow = snow;
		if (_issnow) {
			SetSnowWeather(_issnow);
		}
	}

	/// <summary>
	/// Each night or snow map whose Target equals a swap's Base takes that swap's Override as its
	/// Inactive material. The first matching swap wins.
	/// </summary>
	public void UpdateMaterials(IWMaterialSwap[] Swap) {
		// Day
		if (NightMatMaps != null && NightMatMaps.Length > 0) {
			foreach (MaterialMap mtl in NightMatMaps) {
				foreach (IWMaterialSwap msw in Swap) {
					if (mtl.Target == msw.Base) {
						mtl.Inactive = msw.Override;
						break;
					}
				}
			}
		}
		// Snow
		if (SnowMatMaps != null && SnowMatMaps.Length > 0) {
			foreach (MaterialMap mtl in SnowMatMaps) {
				foreach (IWMaterialSwap msw in Swap) {
					if (mtl.Target == msw.Base) {
						mtl.Inactive = msw.Override;
						break;
					}
				}
			}
		}
		// Current: the changed day materials are applied where they are in use
		if (!_night) UpdateNightMaterials(false);
		if (!_issnow) {
		// update snow materials
			SetSnowWeather(_issnow);
		}
	}

	public void Pause() {
		if (_timeTimer != null) _timeTimer.Cancel();
		_timeTimer = null;
	}

	/// <summary>
	/// Restarts the clock that Pause stopped; does nothing while it runs.
	/// </summary>
	public void Resume() {
		if (_timeTimer == null)
			OnTime();
	}
}
