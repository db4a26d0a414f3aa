// Stand-in for NGUI's UIEventListener (the UI library): forwards the "OnPress" and "OnClick" messages the host sends to delegates.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

    public static UIEventListener Get(GameObject go) => go.AddMissingComponent<UIEventListener>();
}
