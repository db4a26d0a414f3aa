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
    Color mValue = Color.white;

    public Color value
    {
        get { UIWidget w = GetComponent<UIWidget>(); return w ? w.color : mValue; }
        set { mValue = value; UIWidget w = GetComponent<UIWidget>(); if (w) w.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get => transform.localScale; set => transform.localScale = value; }

    protected override void OnUpdate(float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value { get => transform.localRotation; set => transform.localRotation = value; }

    protected override void OnUpdate(float factor, bool isFinished) { value = Quaternion.Euler(Vector3.Lerp(from, to, factor)); }
}

public class TweenVolume : UITweener
{
    public float from;
    public float to = 1f;

    public AudioSource audioSource => GetComponent<AudioSource>();

    public float value
    {
        get { AudioSource s = audioSource; return s ? s.volume : 0f; }
        set { AudioSource s = audioSource; if (s) s.volume = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}
