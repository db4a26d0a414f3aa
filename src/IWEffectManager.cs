/// <summary>
/// Scene-wide holder of effect objects. ActivateEffect forwards requests to a registered callback
/// when one is set; otherwise it toggles Effects by index.
/// </summary>
public class IWEffectManager : UnityEngine.MonoBehaviour {
	public UnityEngine.GameObject[] Effects;
	public SSTools.CallbackArg _callback;

	private static IWEffectManager _instance;
	public static IWEffectManager Instance {
		get { return _instance; }
	}
	// Use this for initialization
	void Awake () {
		// Set ourselves as single instance of this class
		_instance = this;
	}

	public void SetCallback(SSTools.CallbackArg c) {
		_callback = c;
	}

	public void ActivateEffect(int effectNumber, bool active) {
		// With a callback set, the request goes only to that callback and Effects is left to it.
		// Without one, out-of-range numbers are ignored.
		if (_callback != null) {
			_callback(new object[]{effectNumber,active});
		} else	if (effectNumber < Effects.Length)
			Effects[effectNumber].SetActive(active);
	}
}
