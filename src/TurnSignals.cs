/*
 * Makes the turn signals blink by ramping an "_Intensity" float on the left and right signal
 * materials. SetDirLights picks the sides and records the current steering input. FixedUpdate then
 * alternates an on ramp and an off ramp, each followed by a 0.2 second pause. Each phase is
 * reported through the optional callback as {left, right, isOn}, and the blink sound plays at each
 * peak. Steering away and back cancels the signal automatically.
 */
using UnityEngine;

public class TurnSignals : MonoBehaviour
{
	[HideInInspector]
	public CarController _controller;
	
	public float InitialIntensity = 0.01f;
	
	public Material DirLeftMat;
	public Material DirRightMat;
	
	public AudioClip BlinkAudio;

	private float startValue;
	private float intensityValue;

	private bool _left;
	private bool _right;
	private bool _onphase;
	private float _turnStart;
	private bool _autooff;

	private float _phaseTime;
	private bool _phaseEventDone;
	private SSTools.CallbackArg _phaseCallback;



    public bool Left
    {
        get
        {
            return _left;
        }
    }

    public bool Right
    {
        get
        {
            return _right;
        }
    }

	void Awake()
	{
		_controller = GetComponent<CarController>();
		startValue = InitialIntensity;
		intensityValue = InitialIntensity;
		
		// Both materials start at the resting intensity.
		DirLeftMat.SetFloat("_Intensity", startValue);
		DirRightMat.SetFloat("_Intensity", startValue);
	}


	public void SetSignalsCallback(SSTools.CallbackArg phaseOnCallback)
	{
		_phaseCallback = phaseOnCallback;
	}

	public void Initialize(Material matL, Material matR)
	{
		DirLeftMat = matL;
		DirRightMat = matR;
		
		DirLeftMat.SetFloat("_Intensity", intensityValue);
		DirRightMat.SetFloat("_Intensity", intensityValue);
	}

	public void SetDirLights(bool left, bool right)
	{
		_left = left;
		_right = right;
		
		// Steering input at activation, which is the reference point for auto-off.
		_turnStart = _controller.steerInput;
		_autooff = false;
		_phaseTime = Time.time;
		DirLeftMat.SetFloat("_Intensity", InitialIntensity);
		DirRightMat.SetFloat("_Intensity", InitialIntensity);
		
		if (_phaseCallback != null)
		{
			_phaseCallback(new object[]{_left, _right, false});
		}
		
	}
	
	void FixedUpdate()
	{
		if (!_left && !_right)
			return;
		
		if (_onphase)
		{
			if (_phaseTime < Time.time)
			{
				// Intensity rises at 5 per second to one above the resting value, which takes
				// about 0.2 seconds.
				if (intensityValue < startValue + 1)
				{
					intensityValue += Time.deltaTime * 5;
					if (DirLeftMat != null && _left)
					{
						DirLeftMat.SetFloat("_Intensity", intensityValue);
					}
					
					if (DirRightMat != null && _right)
					{
						DirRightMat.SetFloat("_Intensity", intensityValue);
					}
				}
				else
				{
					// At the peak the phase switches to off, the next change waits 0.2 seconds,
					// the callback reports on and the blink sound plays.
					_onphase = !_onphase;
					_phaseTime = Time.time + 0.2f;
					if (_phaseCallback != null)
						_phaseCallback(new object[]{_left, _right, true});
					
					_phaseEventDone = false;
					NGUITools.PlaySound(BlinkAudio, 0.3f);
				}
			}
		}
		else
		{
			if (_phaseTime < Time.time)
			{
				// The off report is sent only once per off phase.
				if (!_phaseEventDone)
				{
					_phaseEventDone = true;
					if (_phaseCallback != null)
						_phaseCallback(new object[]{_left, _right, false});
				}
				
				if (intensityValue > startValue)
				{
					intensityValue -= Time.deltaTime*5;
					if (DirLeftMat != null && _left)
					{
						DirLeftMat.SetFloat("_Intensity", intensityValue);
					}
					
					if (DirRightMat != null && _right)
					{
						DirRightMat.SetFloat("_Intensity", intensityValue);
					}
				}
				else
				{
					// Back at rest, the phase switches to on after another 0.2 second pause.
					_onphase = !_onphase;
					_phaseTime = Time.time + 0.2f;
				}
			}
		}
		
		if (_left || _right)
		{
			if (!_autooff)
			{
				// Auto-off arms once steering moves more than 0.4 from its starting value, and
				// fires when it returns to within 0.2. For example, starting at 0, steering to 0.6
				// and back to 0.1 turns the signals off.
				if (Mathf.Abs(_turnStart - _controller.steerInput) > 0.4f)
				{
					_autooff = true;
				}
			}
			else
			{
				if (Mathf.Abs(_turnStart - _controller.steerInput) < 0.2f)
				{
					_autooff = false;
					_left = _right = false;
					DirLeftMat.SetFloat("_Intensity", InitialIntensity);
					DirRightMat.SetFloat("_Intensity", InitialIntensity);
					if (_phaseCallback != null)
					{
						_phaseCallback(new object[]{_left, _right, false});
					}
				}
			}
		}
	}
	
	
}
