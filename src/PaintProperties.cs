using UnityEngine;

/// <summary>
/// Catalogue entry of a paint: shop data and the body material.
/// </summary>
public class PaintProperties : MonoBehaviour
{
    public int ID;
    public string Name;
    public string IAPId;
    public int Price;
    public int UnlockValue;
    public Material Mat;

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
