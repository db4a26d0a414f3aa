using UnityEngine;

/// <summary>
/// Catalogue entry of a cargo: its prefab and the trailer material that shows it.
/// </summary>
public class CargoProperties : MonoBehaviour
{
    public int ID;
    public GameObject Prefab;
    public Material TrailerMaterial;
    public int TrailerMaterialSlot;
}
