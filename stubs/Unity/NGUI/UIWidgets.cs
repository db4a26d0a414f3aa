// Stand-in for NGUI's UIRect, UIWidget, UILabel, UISprite and UIPanel (the UI library): they hold their values; nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public Transform cachedTransform => transform;
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;

    public override float alpha { get => color.a; set => color.a = value; }
    public Vector2 localSize => new Vector2(width, height);
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName;
    public float fillAmount = 1f;
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;

    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }

    public void UpdateAnchors() { }
}
