/*
 * Builds and runs the accessory picker for one accessory type on the current vehicle.
 * OnFadeInStarted refills the grid with the matching accessories, sorted by unlock value, then
 * price, then name. The next Update lays the grid out and centers it on the selected item. Each
 * centering previews that accessory on the vehicle and refreshes the buy, locked and price
 * widgets. A purchase goes to the server through OnBuySellButton and BuyItemCallback, and
 * DeactivateSheet saves and shows only the equipped accessory again. OnFadeInStarted reads
 * _vehicle, which ActivateSheet sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccessorySheet : CTSMenuSheet
{
	public GameObject MenuItemPrefab;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;
	public GarageSheet Garage;

	/// <summary>
	/// Write-only. OnFadeInStarted reads its Accessories array, so it has to be assigned before the
	/// sheet fades in.
	/// </summary>
	public VehicleInputManager VIM
	{
		set { _vim = value; }
	}

	/// <summary>
	/// Picks which accessories are listed. Changing it drops a remembered _current of another type
	/// on the next fade in.
	/// </summary>
	public AccessoryType AccessoryType
	{
		get { return _type; }
		set { _type = value; }
	}

	public List<AccessoryProperties> Accessories
	{
		get { return _accessories; }
		set { _accessories = value; }
	}


	protected override void Awake()
	{
		base.Awake();
		// Subscribed once here, so every centering of the grid, by the user or by CenterOn in
		// Update, runs OnCenterFinished.
		CoC.onFinished += OnCenterFinished;
	}

	protected override void Update()
	{
		base.Update();

		// Layout waits for the first Update after OnFadeInStarted sets _init. The panel anchors
		// are refreshed before Reposition places the new items, and CenterOn then targets their
		// final positions.
		if (_init)
		{
			_init = false;
			NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
			Grid.Reposition();
			CoC.CenterOn(_initialCenterOn);
		}
	}

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();

		// Destroy old items
		List<Transform> items = Grid.GetChildList();
		foreach (Transform t in items)
			DestroyImmediate(t.gameObject);

		// Keeps only accessories whose Type matches the sheet's type. An empty result gives an
		// empty grid and no item to center on.
		_accessories = new List<AccessoryProperties>(System.Array.FindAll(_vim.Accessories, a => a.Type == _type));

		// reset current if different
		if (_current != null && _current.Type != _type)
			_current = null;

		// get the ID of the accessory already attached to the vehicle
		int activeaccessory = _vehicle.GetAccessory(_type);
		// A previously centered item of this type takes priority over the equipped one, so coming
		// back to the sheet keeps the current preview.
		int selectedaccessory = _current != null ? _current.ID : activeaccessory;

		// For example, unlock 0 sorts before unlock 5. Items with equal unlock values go cheaper
		// first, and equal prices go by name.
		_accessories.Sort((AccessoryProperties x, AccessoryProperties y) =>
		{
			if (x.UnlockValue == y.UnlockValue)
			{
				if (x.Price == y.Price)
					return x.Name.CompareTo(y.Name);

				return x.Price - y.Price;
			}

			return x.UnlockValue - y.UnlockValue;
		});

		// add the list of accessories to the grid
		foreach (AccessoryProperties a in _accessories)
		{
			GameObject go = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
			UILabel label = go.GetComponentInChildren<UILabel>();

			// No name, use the GameObject name
			if (string.IsNullOrEmpty(a.Name))
				a.Name = a.gameObject.name;

			label.text = a.Name;

			// The Tag links the grid item to its properties so OnCenterFinished can recover the
			// accessory from the centered object.
			go.GetComponent<Tag>().ObjectValue = a;

			// Currently selected accessory?
			if (selectedaccessory == a.ID)
				_initialCenterOn = go.transform;

			// Hide accessories not on the vehicle
			if (selectedaccessory != activeaccessory && a.ID == activeaccessory)
				a.Show(false);
		}

		_init = true;
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		// Resolves the vehicle from the locally stored VehicleID. The accessory and jobs lookups
		// in this class use it.
		_vehicle = _data.GetVehicle(_local.VehicleID);
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();

		// Save settings when leaving this sheet
		if(_data)
			_local.Save(_data);

		if (_vehicle)
		{
			// Undoes any preview, so only the equipped accessory stays visible. An item that was
			// previewed but not bought disappears.
			int activeaccessory = _vehicle.GetAccessory(_type);

			// restore accessories to the vehicle (to preview changes)
			foreach (AccessoryProperties a in _accessories)
			{
				a.Show(a.ID == activeaccessory);
			}
		}


	}

	// Event Handlers
	void OnCenterFinished()
	{
		GameObject go = CoC.centeredObject;
		if (go == null)
			return;

		Tag tag = go.GetComponent<Tag>();
		if (tag == null)
			return;
		
		// reset the label colors
		for (int i = 0; i < Grid.transform.childCount; i++)
		{
			Transform child =  Grid.transform.GetChild(i);
			child.GetComponentInChildren<UILabel>().color = DefaultColor;
		}

		UILabel label = go.GetComponentInChildren<UILabel>();
		label.color = CenteredColor;

		AccessoryProperties acc = tag.ObjectValue as AccessoryProperties;
		UpdateBuySellInfo(acc);

		// switch accessory
		if (_current)
			_current.Show(false);
		_current = acc;
		_current.Show(true);
	}

	// Helper Methods
	private void UpdateBuySellInfo(AccessoryProperties p)
	{
		// Check for requirements
		bool locked = p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0;

		// update buy/sell button
		UILabel btnlbl = BuySellBtn.GetComponentInChildren<UILabel>();
		if (p.Owned)
		{
			btnlbl.text = "Owned";
			btnlbl.color = DefaultColor;
			ItemPrice.text = string.Empty;

			// Centering an owned item equips it straight away.
			_vehicle.SetAccessory(_type, p.ID);

		}
		else
		{
			btnlbl.text = "Buy";
			btnlbl.color = Color.green;

			if (p.Price > 0)
				ItemPrice.text = "$" + p.Price.ToString();
			else 
				ItemPrice.text = string.Empty;

			// Locked widget
			WidgetHelper helper = Locked.GetComponent<WidgetHelper>();
			if (p.UnlockValue > _vehicle.Jobs)
			{
				(helper.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Jobs).ToString() + " jobs, $" + p.Price;				
			}
			else if (p.Price > _local.Funds)
			{
				(helper.Widgets[0] as UILabel).text = "$" + (p.Price - _local.Funds).ToString() + " needed";			
			}
			else if (p.Price < 0)
			{
				if (!string.IsNullOrEmpty(p.IAPId))
				{
					UnityEngine.Purchasing.Product prod = IAPManager.Instance.GetProduct(p.IAPId);
					(helper.Widgets[0] as UILabel).text = prod.metadata.localizedDescription;
				}
				else
				{
					(helper.Widgets[0] as UILabel).text = string.Empty;
				}
			}
			else
			{
				(helper.Widgets[0] as UILabel).text = string.Empty;
			}

		}

		// The IAP button shows for any unowned item that has an IAPId, whether or not it is
		// locked.
		BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
		Locked.SetActive(locked && !p.Owned);

		BuySellBtn.isEnabled = !p.Owned && !locked;
		BuySellBtn.UpdateColor(true);
	}

	// Event handlers
	public void OnBuySellButton()
	{
		// Stays disabled until a callback runs UpdateBuySellInfo, which blocks repeat requests
		// while one is pending.
		BuySellBtn.isEnabled = false;

		Dictionary<string, object> vars = new Dictionary<string, object>();
		vars.Add("itemid", _current.ID);
		vars.Add("id", _local.ActiveProfile.ID);

		_api.SendRequest("/buyitem/", vars, BuyItemCallback, null);

	}

	void BuyItemCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			// The server's funds value replaces the local one and is not computed from the price.
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);

			int itemid = SSTools.GetDictInt("itemid", r.Dict);

			// mark as owned
			AccessoryProperties acc = FindAccessory(itemid);

			if(acc)
				acc.Owned = true;
			
			// The item is equipped and saved only if it is still the centered one; otherwise it is
			// just marked owned.
			if (_current == acc)
			{
				_vehicle.SetAccessory(_type, _current.ID);
				_local.Save(_data);
				UpdateBuySellInfo(acc);
			}

			_manager.Notification.Add("You bought '" + acc.Name + "'", true);
			UpdateFunds();
		}
		else if (r.Error == "errNoFunds")
		{
			_manager.Notification.Add("Not enough funds!", false);
			UpdateBuySellInfo(_current);
		}
		else
		{
			_manager.Notification.Add("Transaction failed, please try again later!", false);
			// The button turned off for the request is back for the centred item.
			UpdateBuySellInfo(_current);
		}
	}

	/// <summary>
	/// On success it marks the item unowned and saves. If the item is centered, the slot is set to
	/// 0. The funds label is written directly, without the scale tween that UpdateFunds plays.
	/// </summary>
	void SellItemCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);

			int itemid = SSTools.GetDictInt("itemid", r.Dict);

			// mark as not owned
			AccessoryProperties acc = FindAccessory(itemid);

			acc.Owned = false;
			if (_current == acc)
			{
				_vehicle.SetAccessory(_type, 0);
			}
			_local.Save(_data);

			_manager.Notification.Add("You sell your '" + acc.Name + "'", true);

			// update funds
			Funds.text = "$" + _local.Funds.ToString();
		}
		else if (r.Error == "errNoItem")
		{
			_manager.Notification.Add("You don't own this vehicle!", false);
		}
		else
		{
			// Error
			_manager.Notification.Add("Transaction failed, please try again later!", false);
		}
	}

	/// <summary>
	/// Linear search over the listed accessories. Returns the first ID match, or null.
	/// </summary>
	AccessoryProperties FindAccessory(int id)
	{
		foreach (AccessoryProperties a in _accessories)
		{
			if (a.ID == id)
			{
				return a;
			}
		}

		return null;
	}

	// IAPManager handler
	public void OnBuyIAP()
	{
		DoBuyIAP(_current.IAPId);
	}

	public override void OnBuyIAPCompleted(APIResponse r)
	{
		base.OnBuyIAPCompleted(r);
		// After a successful in-app purchase, the buttons are refreshed for the centered item.
		if (r.IsResponseSuccess())
		{
			// Reset button state
			UpdateBuySellInfo(_current);
		}
	}

	/// <summary>
	/// Set by OnFadeInStarted and cleared by the Update pass that lays out the grid.
	/// </summary>
	bool _init;
	Transform _initialCenterOn;
	/// <summary>
	/// The accessory currently previewed on the vehicle. It persists across fade-ins while the type
	/// stays the same.
	/// </summary>
	AccessoryProperties _current;
	VehicleProperties _vehicle;
	VehicleInputManager _vim;
	AccessoryType _type;
	List<AccessoryProperties> _accessories;
}
