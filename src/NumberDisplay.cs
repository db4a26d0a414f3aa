using UnityEngine;

/// <summary>
/// Digital read-out of a whole number (the dashboard speed).
/// </summary>
public class NumberDisplay : MonoBehaviour
{
    public UILabel Label;

    public int Number
    {
        set { Label.text = value.ToString(); }
    }
}
