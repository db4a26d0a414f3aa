using UnityEngine;

/// <summary>
/// Inspector list of widgets and objects of a UI group, reached by index.
/// </summary>
public class WidgetHelper : MonoBehaviour
{
    public UIWidget[] Widgets;
    public GameObject[] Objects;
}
