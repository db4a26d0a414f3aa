// Stand-in for NGUI's UIToggle (the UI library): a checkbox or, with a group, a radio button.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> list = new List<UIToggle>();

    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mIsActive;

    /// <summary>Switching a group member on first switches the enabled others of its group off.</summary>
    public bool value
    {
        get => mIsActive;
        set
        {
            if (mIsActive == value) return;
            if (value && group != 0)
                foreach (UIToggle t in list.ToArray())
                    if (t && t != this && t.group == group) t.value = false;
            mIsActive = value;
            UIToggle prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void OnClick()
    {
        if (enabled && !(group != 0 && mIsActive)) value = !value;
    }
}
