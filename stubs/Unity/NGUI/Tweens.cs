// Stand-in for NGUI's TweenAlpha, TweenColor, TweenScale, TweenRotation and TweenVolume (the UI library): each lerps from..to and applies the value to its target on the same object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    float mValue = 1f;

    /// <summary>The alpha of the UIWidget or UIPanel on the same object, when there is one.</summary>
    public float value
    {
        get { UIRect r = GetComponent<UIRect>(); return r ? r.alpha : mValue; }
        set { mValue = value; UIRect r = GetComponent<UIRect>(); if (r) r.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w) w.color = Color.Lerp(from, to, factor);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor)); }
}

public class TweenVolume : UITweener
{
    public float from;
    public float to = 1f;

    public AudioSource audioSource => GetComponent<AudioSource>();

    protected override void OnUpdate(float factor, bool isFinished)
    {
        AudioSource s = audioSource;
        if (s) s.volume = Mathf.Lerp(from, to, factor);
    }
}
