using UnityEngine;

/// <summary>
/// Moves a character between the targets of a cell (no characters in this project).
/// </summary>
public class IWNPCMovement : MonoBehaviour
{
}
