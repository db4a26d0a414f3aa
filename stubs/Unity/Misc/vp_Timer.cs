// Stand-in for UFPS's vp_Timer: delayed, optionally repeated callbacks on game time, ticked by a hidden persistent object.
using System.Collections.Generic;
using UnityEngine;

public class vp_Timer : Object
{
    public delegate void Callback();

    static readonly List<vp_Timer> _timers = new List<vp_Timer>();
    static Ticker _ticker;

    Callback _callback;
    int _iterations;
    float _interval, _due;

    /// <summary>Calls callback after delay seconds, iterations times (0 or less: until cancelled), interval
    /// apart (below 0: delay apart). A finished or cancelled timer is destroyed.</summary>
    public static vp_Timer In(float delay, Callback callback, int iterations = 1, float interval = -1)
    {
        if (_ticker == null)
        {
            // After an engine reset the old timers went with their ticker.
            foreach (vp_Timer t in _timers) DestroyImmediate(t);
            _timers.Clear();
            var go = new GameObject("vp_Timer") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            _ticker = go.AddComponent<Ticker>();
        }
        var timer = new vp_Timer { name = "vp_Timer", _callback = callback, _iterations = iterations, _interval = interval < 0f ? delay : interval, _due = Time.time + delay };
        _timers.Add(timer);
        return timer;
    }

    public void Cancel()
    {
        _timers.Remove(this);
        DestroyImmediate(this);
    }

    class Ticker : MonoBehaviour
    {
        void Update()
        {
            foreach (vp_Timer t in _timers.ToArray())
            {
                if (!t || Time.time + 1e-4f < t._due) continue;
                if (--t._iterations == 0) t.Cancel();
                else t._due += t._interval;
                t._callback?.Invoke();
            }
        }
    }
}
