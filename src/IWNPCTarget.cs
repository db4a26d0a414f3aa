using UnityEngine;

/// <summary>
/// A place in a cell that characters walk to (no characters in this project).
/// </summary>
public class IWNPCTarget : MonoBehaviour
{
}
