/*
 * Garage page that lists the active vehicle's wheels in a centring scroll grid. The calls run in
 * order: ActivateSheet resolves the vehicle, OnFadeInStarted rebuilds the grid and sets _init, and
 * the next Update lays it out and centres it, which runs OnCenterFinished. Centring an item
 * highlights it, previews it through the VehicleInputManager and refreshes the buy, price, locked
 * and IAP widgets. Purchases go to /buyitem/, and the reply's funds and item id update local
 * state.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class WheelsSheet : CTSMenuSheet {
  public GameObject MenuItemPrefab;
  public UIGrid Grid;
  public UICenterOnChild CoC;
  public UIButton BuySellBtn;
  public Color CenteredColor;
  public Color DefaultColor;
  public UILabel ItemPrice;
  public GarageSheet Garage;

  private bool _init;
  private Transform _initialCenterOn;
  private WheelProperties _current;
  private VehicleProperties _vehicle;
  private VehicleInputManager _vim;

  /// <summary>
  /// Changing the controller clears the selection, so the next fade-in starts from the vehicle's
  /// fitted wheel.
  /// </summary>
  public VehicleInputManager VIM {
    set {
      if (_vim != value) {
        _current = null;
      }
      _vim = value;
    }
  }

  protected override void Awake() {
    base.Awake();
    CoC.onFinished += OnCenterFinished;
  }

  protected override void Update() {
    base.Update();
    // Anchors are refreshed before Reposition so that CenterOn works on the current layout.
    if (_init) {
      _init = false;

      NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
      Grid.Reposition();
      CoC.CenterOn(_initialCenterOn);
    }
  }

  public override void OnFadeInStarted() {
    base.OnFadeInStarted();

    List<Transform> childs = Grid.GetChildList();
    foreach (Transform child in childs) {
      // DestroyImmediate removes old items now, so they are not counted in the new layout.
      GameObject.DestroyImmediate(child.gameObject);
    }

    // fill the list
    if (_current == null) {
      // On the first show, or after a controller change, the vehicle's current wheel is selected.
      _current = _vehicle.GetWheel();
    }

    var wheels = new List<WheelProperties>(_vehicle.Wheels);
    // Sorts by unlock value, then price, then name: (0, $500) comes before (0, $900), which comes
    // before (5, $100).
    wheels.Sort((x, y) => {
      if (x.UnlockValue == y.UnlockValue) {
        if (x.Price == y.Price) {
          return x.Name.CompareTo(y.Name);
        }
        return x.Price - y.Price;
      }

      return x.UnlockValue - y.UnlockValue;
    });
    foreach (var wheel in wheels) {
      GameObject item = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);

      UILabel label = item.GetComponentInChildren<UILabel>();
      label.text = wheel.Name;
      item.GetComponent<Tag>().ObjectValue = wheel;

      // initial center
      if (_current.ID == wheel.ID) {
        _initialCenterOn = item.transform;
      }
    }

    BuySellBtn.isEnabled = (wheels.Count > 0);
    _init = true;
  }

  public override void ActivateSheet() {
    base.ActivateSheet();

    // OnFadeInStarted depends on this vehicle.
    _vehicle = _data.GetVehicle(_local.VehicleID);
  }

  public override void DeactivateSheet() {
    base.DeactivateSheet();

    if (_data) {
      _local.Save(_data);
    }
  }

  private void OnCenterFinished() {
    GameObject centeredGO = CoC.centeredObject;
    if (centeredGO == null) {
      return;
    }

    // get the tag on the centered item
    Tag tag = centeredGO.GetComponent<Tag>();
    if (tag == null) {
      return;
    }

    // set default color for other items
    for (int i = 0; i < Grid.transform.childCount; i++) {
      Transform child = Grid.transform.GetChild(i);
      child.GetComponentInChildren<UILabel>().color = DefaultColor;
    }

    // set color for the center item
    UILabel label = centeredGO.GetComponentInChildren<UILabel>();
    label.color = CenteredColor;

    WheelProperties wheel = tag.ObjectValue as WheelProperties;

    UpdateBuySellInfo(wheel);

    _current = wheel;
  }

  private void UpdateBuySellInfo(WheelProperties p) {
    // Locked means short on jobs, short on funds, or a negative price.
    bool locked = (p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0);

    // check if the current wheel is owned or not
    UILabel lbl = BuySellBtn.GetComponentInChildren<UILabel>();
    // Centring an owned wheel also equips it.
    if (p.Owned) {
      _vehicle.ActiveWheel = p.ID;

      lbl.text = "Owned";
      lbl.color = DefaultColor;
      ItemPrice.text = string.Empty;
    } else {
      lbl.text = "Buy";
      lbl.color = Color.green;

      // update locked widget
      if (p.Price > 0) {
        ItemPrice.text = "$" + p.Price.ToString();
      } else {
        ItemPrice.text = string.Empty;
      }

      WidgetHelper wh = Locked.GetComponent<WidgetHelper>();
      // The locked message is chosen in priority order. For example, unlock 10 with 7 jobs shows
      // "3 jobs, $price".
      if (p.UnlockValue > _vehicle.Jobs) {
        (wh.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Jobs).ToString() + " jobs, $" + p.Price;
      } else if (p.Price > _local.Funds) {
        (wh.Widgets[0] as UILabel).text = "$" + (p.Price - _local.Funds).ToString() + " needed";
      } else if (p.Price < 0) {
        if (!string.IsNullOrEmpty(p.IAPId)) {
          Product product = IAPManager.Instance.GetProduct(p.IAPId);
          (wh.Widgets[0] as UILabel).text = product.metadata.localizedDescription;
        } else {
          (wh.Widgets[0] as UILabel).text = string.Empty;
        }
      } else {
        (wh.Widgets[0] as UILabel).text = string.Empty;
      }
    }

    // Buying is enabled only for an unowned, unlocked wheel.
    BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
    Locked.SetActive(locked && !p.Owned);
    BuySellBtn.isEnabled = (!p.Owned && !locked);
    BuySellBtn.UpdateColor(true);

    // Previews the centred wheel on the vehicle.
    _vim.SetWheels(p);
  }

  public void OnBuySellButton() {
    // Stays disabled until a reply refreshes the buy widgets.
    BuySellBtn.isEnabled = false;

    Dictionary<string, object> data = new Dictionary<string, object>();
    data.Add("itemid", _current.ID);
    data.Add("id", _local.ActiveProfile.ID);
    _api.SendRequest("/buyitem/", data, BuyItemCallback);
  }

  private void BuyItemCallback(APIResponse r) {
    if (r.IsResponseSuccess()) {
      // Funds come from the server reply.
      _local.Funds = SSTools.GetDictInt("funds", r.Dict);
      int itemid = SSTools.GetDictInt("itemid", r.Dict);

      WheelProperties wheel = _vehicle.GetWheel(itemid);
      wheel.Owned = true;

      // it's the current wheel
      if (_current == wheel) {
        // The wheel is equipped and saved only if it is still centred; otherwise DeactivateSheet
        // saves the ownership change.
        _vehicle.ActiveWheel = _current.ID;
        _local.Save(_data);

        UpdateBuySellInfo(wheel);
      }

      _manager.Notification.Add("You bought '" + wheel.Name + "'", true);

      UpdateFunds();
    } else {
      if (r.Error == "errNoFunds") {
        _manager.Notification.Add("Not enough funds!", false);
      } else {
        _manager.Notification.Add("Transaction failed, please try again later!", false);
      }
      // The button turned off for the request is back for the centred item.
      UpdateBuySellInfo(_current);
    }
  }

  private void SellItemCallback(APIResponse r) {
    if (r.IsResponseSuccess()) {
      _local.Funds = SSTools.GetDictInt("funds", r.Dict);
      int itemid = SSTools.GetDictInt("itemid", r.Dict);

      WheelProperties wheel = _vehicle.GetWheel(itemid);
      wheel.Owned = false;

      // it's the current wheel
      if (_current == wheel) {
        // Selling the centred wheel sets ActiveWheel to 0.
        _vehicle.ActiveWheel = 0;
      }

      _local.Save(_data);

      _manager.Notification.Add("You sell your '" + wheel.Name + "'", true);

      UpdateBuySellInfo(wheel);

      UpdateFunds();
    } else {
      if (r.Error == "errNoItem") {
        _manager.Notification.Add("You don't own this vehicle!", false);
      } else {
        _manager.Notification.Add("Transaction failed, please try again later!", false);
      }
    }
  }

  public void OnBuyIAP() {
    DoBuyIAP(_current.IAPId);
  }

  public override void OnBuyIAPCompleted(APIResponse r) {
    base.OnBuyIAPCompleted(r);

    if (r.IsResponseSuccess()) {
      // After a successful IAP, refreshes the widgets for the centred wheel.
      UpdateBuySellInfo(_current);
    }
  }

  protected override string GetActiveIAPItem() {
    // The centred wheel's IAP id takes precedence over the base class choice.
    if (_current != null && !string.IsNullOrEmpty(_current.IAPId)) {
      return _current.IAPId;
    }

    return base.GetActiveIAPItem();
  }
}
