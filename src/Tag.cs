using UnityEngine;

/// <summary>
/// Free payload attached to a menu item, toggle or pooled object.
/// </summary>
public class Tag : MonoBehaviour
{
    public string StringValue;
    public int IntValue;
    public object ObjectValue;
}
