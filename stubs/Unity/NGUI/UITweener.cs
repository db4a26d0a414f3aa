// Stand-in for NGUI's UITweener (the UI library): plays a factor from 0 to 1 or back over duration, on unscaled time, then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public float duration = 1f;
    public float delay;
    [SerializeField] float mFactor;
    float mWait;

    public float tweenFactor { get => mFactor; set => mFactor = Mathf.Clamp01(value); }

    /// <summary>1 plays toward 1 (forward), -1 toward 0 (reverse).</summary>
    public int direction { get; private set; } = 1;

    public void PlayForward() => Play(1);
    public void PlayReverse() => Play(-1);

    void Play(int dir)
    {
        direction = dir;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mFactor = direction < 0 ? 1f : 0f;
        Sample(mFactor, false);
    }

    void OnEnable() { mWait = delay; }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (mWait > 0f)
        {
            mWait -= dt;
            return;
        }
        // Linear and played once in this stub; NGUI also eases by its curve and method and can
        // loop or ping-pong.
        mFactor = Mathf.Clamp01(mFactor + direction * (duration > 0f ? dt / duration : 1f));
        bool done = direction > 0 ? mFactor >= 1f : mFactor <= 0f;
        Sample(mFactor, done);
        if (!done) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    public void Sample(float factor, bool isFinished) => OnUpdate(Mathf.Clamp01(factor), isFinished);

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void SetOnFinished(EventDelegate.Callback del) => SetOnFinished(new EventDelegate(del));

    public void SetOnFinished(EventDelegate del)
    {
        onFinished.Clear();
        onFinished.Add(del);
    }

    public void RemoveOnFinished(EventDelegate del) => onFinished.Remove(del);
}
