/*
 * Describes a purchasable accessory and maps its ownership onto the LocalPlayer item list,
 * fetching that player lazily on first use.
 */
using UnityEngine;

public class AccessoryProperties : MonoBehaviour {
  public AccessoryType Type;
  public int ID = -1;
  public string Name;
  public string IAPId = null;
  public int Price = 0;
  public int UnlockValue = 0;

  public bool Owned {
    get {
      if (_local == null)  {
        _local = LocalPlayer.Instance();
      }

      // ID 0 always counts as owned.
      return ID == 0 || _local.IsItem(ID);
    }

    set {
      if (_local == null)  {
        _local = LocalPlayer.Instance();
      }

      // The setter ignores ID 0 and negative IDs such as the default -1.
      if (ID > 0) {
        if (value) {
          _local.AddItem(ID);
        } else {
          _local.RemoveItem(ID);
        }
      }
    }
  }

  private LocalPlayer _local;

  public void Show(bool show) {
    gameObject.SetActive(show);
  }
}
