using UnityEngine;

/// <summary>
/// A character registered on a traffic waypoint (no characters in this project).
/// </summary>
public class NPCAgent : MonoBehaviour
{
}
