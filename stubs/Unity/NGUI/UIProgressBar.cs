// Stand-in for NGUI's UIProgressBar and UISlider (the UI library): a 0..1 value that raises onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue = 1f;

    public Transform cachedTransform => transform;

    public float value
    {
        get => mValue;
        set
        {
            value = Mathf.Clamp01(value);
            if (mValue == value) return;
            mValue = value;
            UIProgressBar prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }
}

/// <summary>
/// Adds nothing in this stub; NGUI's UISlider lets the user drag the value by touch or mouse.
/// </summary>
public class UISlider : UIProgressBar
{
}
