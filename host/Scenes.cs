using System;
using UnityEngine;

/// <summary>The host's scene builders, one file per scene (placeholder art: widgets hold text and
/// colour only), and the small builders they share. Register names the scenes for the engine.</summary>
public static partial class Scenes
{
    public static void Register()
    {
        Catalogue.Build();
        Runtime.RegisterScene("Menu", BuildMenu);
        RegisterWorld();
    }

    static partial void RegisterWorld();

    /// <summary>A new object under parent (a scene root when parent is null).</summary>
    public static GameObject Node(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A new object under parent holding a new T.</summary>
    public static T Add<T>(GameObject parent, string name) where T : Component => Node(name, parent).AddComponent<T>();

    public static UILabel Label(GameObject parent, string name, string text = "")
    {
        UILabel l = Add<UILabel>(parent, name);
        l.text = text;
        return l;
    }

    public static UISprite Sprite(GameObject parent, string name, Color color)
    {
        UISprite s = Add<UISprite>(parent, name);
        s.color = color;
        return s;
    }

    /// <summary>A button with a caption label ("Label") whose onClick calls the action.</summary>
    public static UIButton Button(GameObject parent, string name, Action onClick, string caption = null)
    {
        UIButton b = Sprite(parent, name, Color.white).gameObject.AddComponent<UIButton>();
        if (onClick != null) b.onClick.Add(new EventDelegate(() => onClick()));
        Label(b.gameObject, "Label", caption ?? name);
        return b;
    }

    /// <summary>A toggle with a Tag (int and text value) and a WidgetHelper whose first widget is its sprite.</summary>
    public static UIToggle Toggle(GameObject parent, string name, int group, int tagInt, string tagText, Action onChange)
    {
        UISprite s = Sprite(parent, name, Color.white);
        Tag tag = s.gameObject.AddComponent<Tag>();
        tag.IntValue = tagInt;
        tag.StringValue = tagText;
        s.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { s };
        UIToggle t = s.gameObject.AddComponent<UIToggle>();
        t.group = group;
        if (onChange != null) t.onChange.Add(new EventDelegate(() => onChange()));
        Label(s.gameObject, "Label", tagText);
        return t;
    }

    public static UISlider Slider(GameObject parent, string name, Action onChange)
    {
        UISlider s = Add<UISlider>(parent, name);
        if (onChange != null) s.onChange.Add(new EventDelegate(() => onChange()));
        return s;
    }

    /// <summary>A panel whose UIPanel alpha a stopped TweenAlpha plays from..to.</summary>
    public static TweenAlpha Fader(GameObject parent, string name, float from, float to, bool active = true)
    {
        GameObject go = Node(name, parent, active);
        go.AddComponent<UIPanel>();
        return Tween<TweenAlpha>(go, t => { t.from = from; t.to = to; });
    }

    /// <summary>Adds a stopped tween (as placed in the editor) to go.</summary>
    public static T Tween<T>(GameObject go, Action<T> setup = null) where T : UITweener
    {
        T t = go.AddComponent<T>();
        t.enabled = false;
        setup?.Invoke(t);
        return t;
    }
}
