// Stand-in for NGUI's UIButton (the UI library): runs onClick when the host sends "OnClick" and the button is enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public Color disabledColor = Color.gray;
    [SerializeField] Color mDefaultColor = Color.white;
    [SerializeField] string mNormalSprite;
    [SerializeField] bool mIsEnabled = true;

    public Color defaultColor
    {
        get => mDefaultColor;
        set { mDefaultColor = value; UpdateColor(true); }
    }

    public bool isEnabled
    {
        get => mIsEnabled && enabled;
        set { mIsEnabled = value; UpdateColor(true); }
    }

    /// <summary>Also shown on the UISprite of the button, as NGUI does in the normal state.</summary>
    public string normalSprite
    {
        get => mNormalSprite;
        set
        {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite) sprite.spriteName = value;
        }
    }

    public void UpdateColor(bool instant)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w) w.color = isEnabled ? mDefaultColor : disabledColor;
    }

    void OnClick()
    {
        if (!isEnabled) return;
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}
