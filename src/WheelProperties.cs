using UnityEngine;

/// <summary>
/// Catalogue entry of a wheel set: shop data, the front and rear meshes and the second material.
/// </summary>
public class WheelProperties : MonoBehaviour
{
    public int ID;
    public string Name;
    public string IAPId;
    public int Price;
    public int UnlockValue;
    public Mesh FrontMesh;
    public Mesh RearMesh;
    public Material SecondMaterial;

    // Item 0 is the default and always owned; others are the local player's items.
    public bool Owned
    {
        get { return ID == 0 || LocalPlayer.Instance().IsItem(ID); }
        set
        {
            if (ID <= 0) return;
            if (value) LocalPlayer.Instance().AddItem(ID); else LocalPlayer.Instance().RemoveItem(ID);
        }
    }
}
