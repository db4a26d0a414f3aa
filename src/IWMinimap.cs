using UnityEngine;

/// <summary>
/// The map overlay of the world scene, shown and hidden through its View object.
/// </summary>
public class IWMinimap : MonoBehaviour
{
    public GameObject View;

    private static IWMinimap _instance;

    public static IWMinimap Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    public void Show(bool show)
    {
        View.SetActive(show);
    }

    public bool IsVisible()
    {
        return View.activeSelf;
    }
}
