/*
 * Lists the selected vehicle's paints in a scrolling grid, previews whichever paint is centred,
 * and buys paints through the server API or in-app purchases. ActivateSheet resolves the vehicle,
 * OnFadeInStarted rebuilds the grid and picks the paint to centre, and the next Update lays out
 * the grid and centres it. Each finished centring triggers OnCenterFinished, which highlights the
 * item, refreshes the price, lock and buy controls through UpdateBuySellInfo, and records the
 * paint as _current. Purchase replies update funds and ownership, and centring on an owned paint
 * makes it the vehicle's active paint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PaintsSheet : CTSMenuSheet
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
    /// Set after the grid is rebuilt, so the next Update repositions and centres it once.
    /// </summary>
    private bool _init;
    private Transform _initialCenterOn;
    private PaintProperties _current;
    private VehicleProperties _vehicle;
    private VehicleInputManager _vim;

    /// <summary>
    /// Assigning a different manager clears _current, so the next fill starts from the vehicle's
    /// own paint instead of one chosen for another vehicle.
    /// </summary>
    public VehicleInputManager VIM
    {
        set
        {
            if (_vim != value)
            {
                _current = null;
            }
            _vim = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        CoC.onFinished += OnCenterFinished;
    }

    protected override void Update()
    {
        base.Update();

        if (_init)
        {
            // Layout runs here, after the items created in OnFadeInStarted exist. Anchors are
            // updated before Reposition and centring so the grid is measured against the current
            // panel.
            _init = false;

            NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();

        List<Transform> children = Grid.GetChildList();

        foreach (Transform child in children)
        {
            // Old entries are removed at once, so the grid holds only the items built below.
            DestroyImmediate(child.gameObject);
        }

        if (_current == null)
        {
            // Falls back to the vehicle's current paint when nothing is chosen yet, e.g. after a
            // VIM change.
            _current = _vehicle.GetPaint();
        }

        List<PaintProperties> paints = new List<PaintProperties>(_vehicle.Paints);
        // Sorts by unlock requirement, then price, then name: e.g. (0 jobs, $500) comes before (0
        // jobs, $900), which comes before (2 jobs, $0).
        paints.Sort((x, y) =>
            {
                int sort = x.UnlockValue - y.UnlockValue;
                if (sort == 0)
                {
                    sort = x.Price - y.Price;
                    if (sort == 0)
                    {
                        sort = x.Name.CompareTo(y.Name);
                    }
                }
                return sort;
            }
        );

        foreach (PaintProperties value in paints)
        {
            GameObject o = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            UILabel lbl = o.GetComponentInChildren<UILabel>();
            lbl.text = value.Name;

            Tag tag = o.GetComponent<Tag>();
            // The paint travels with its item through the Tag, where OnCenterFinished reads it
            // back.
            tag.ObjectValue = value;

            // Only the item whose ID matches _current is chosen as the one to centre on.
            if (_current.ID == value.ID)
            {
                _initialCenterOn = o.transform;
            }
        }

        _init = true;
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        // OnFadeInStarted and the purchase code read the _vehicle resolved here.
        _vehicle = _data.GetVehicle(_local.VehicleID);

    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();
        
        // Saves on leaving only when _data is present.
        if (_data)
        {
            _local.Save(_data);
        }
    }

    private void OnCenterFinished()
    {
        GameObject o = CoC.centeredObject;
        if (o == null)
        {
            return;
        }

        Tag tag = o.GetComponent<Tag>();
        if (tag == null)
        {
            return;
        }

        // Every label is reset first, so only the newly centred item keeps CenteredColor.
        for (int i = 0; i < Grid.transform.childCount; i++)
        {
            Transform t = Grid.transform.GetChild(i);
            t.GetComponentInChildren<UILabel>().color = DefaultColor;
        }

        UILabel lbl = o.GetComponentInChildren<UILabel>();
        lbl.color = CenteredColor;

        PaintProperties pp = tag.ObjectValue as PaintProperties;
        UpdateBuySellInfo(pp);
        
        // UpdateBuySellInfo works from its parameter, so _current is updated only after it.
        _current = pp;
    }

    private void UpdateBuySellInfo(PaintProperties p)
    {
        // A negative price also locks the item against the Buy button; when such an item has an
        // IAPId, the lock label shows that product's store description.
        bool locked = p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0;

        UILabel lbl = BuySellBtn.GetComponentInChildren<UILabel>();
        if (p.Owned)
        {
            lbl.text = "Owned";
            lbl.color = DefaultColor;
            ItemPrice.text = string.Empty;

            // Centring on an owned paint equips it as the vehicle's active paint.
            _vehicle.ActivePaint = p.ID;
        }
        else
        {
            lbl.text = "Buy";
            lbl.color = Color.green;
            if (p.Price > 0)
            {
                ItemPrice.text = "$" + p.Price.ToString();
            }
            else
            {
                ItemPrice.text = string.Empty;
            }

            WidgetHelper wh = Locked.GetComponent<WidgetHelper>();
            // The lock label reports the first unmet condition. For example, UnlockValue 5 with 3
            // jobs and price 2000 reads "2 jobs, $2000"; with enough jobs, price 2000 and 1500
            // funds reads "$500 needed".
            if (p.UnlockValue > _vehicle.Jobs)
            {
                (wh.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Jobs) + " jobs, $" + p.Price;

            }
            else if (p.Price > _local.Funds)
            {
                (wh.Widgets[0] as UILabel).text = "$" + (p.Price - _local.Funds) + " needed";
            }
            else if (p.Price < 0)
            {
                if (!string.IsNullOrEmpty(p.IAPId))
                {
                    UnityEngine.Purchasing.Product prod = IAPManager.Instance.GetProduct(p.IAPId);
                    (wh.Widgets[0] as UILabel).text = prod.metadata.localizedDescription;
                }
                else
                {
                    (wh.Widgets[0] as UILabel).text = string.Empty;
                }
            }
            else
            {
                (wh.Widgets[0] as UILabel).text = string.Empty;
            }

        }

        // The IAP button shows for any unowned paint with an IAPId, whether or not the item is
        // otherwise locked.
        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
        Locked.SetActive(locked && !p.Owned);
        BuySellBtn.isEnabled = !p.Owned && !locked;
        BuySellBtn.UpdateColor(true);

        // The centred paint is previewed on the vehicle whether or not it is owned.
        _vim.SetPaint(p);
    }

    public void OnBuySellButton()
    {
        // Disabled until the reply arrives; the callback re-enables it via UpdateBuySellInfo when
        // the bought paint is still centred or the purchase failed.
        BuySellBtn.isEnabled = false;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Sends the centred paint's ID and the active profile ID; BuyItemCallback handles the
        // reply.
        parameters.Add("itemid", _current.ID);
        parameters.Add("id", _local.ActiveProfile.ID);
        _api.SendRequest("/buyitem/", parameters, BuyItemCallback);

	}

	void BuyItemCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int id = SSTools.GetDictInt("itemid", r.Dict);
			// The paint is found from the ID in the reply, not from _current, since the user may
			// have centred another item while waiting.
			PaintProperties pp = _vehicle.GetPaint(id);
			pp.Owned = true;

			// The bought paint is refreshed, equipped and saved only when it is still centred.
			if (_current == pp)
			{
				UpdateBuySellInfo(pp);
                _vehicle.ActivePaint = _current.ID;
                _local.Save(_data);
			}

			_manager.Notification.Add("You bought '" + pp.Name + "'", true);
			UpdateFunds();
		}
		else
		{
			if (r.Error == "errNoFunds")
			{
				_manager.Notification.Add("Not enough funds!", false);
			}
			else
			{
				_manager.Notification.Add("Transaction failed, please try again later!", false);
			}
			// The button turned off for the request is back for the centred item.
			UpdateBuySellInfo(_current);
		}
	}

	void SellItemCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int id = SSTools.GetDictInt("itemid", r.Dict);
			PaintProperties pp = _vehicle.GetPaint(id);
			pp.Owned = false;

			// Selling the centred paint clears the active paint to 0; the save below runs either
			// way.
			if (_current == pp)
			{
                _vehicle.ActivePaint = 0;
				
			}

            _local.Save(_data);
			_manager.Notification.Add("You sell your '" + pp.Name + "'", true);
			Funds.text = "$"+_local.Funds.ToString();
		}
		else
		{
			if (r.Error == "errNoItem")
			{
				_manager.Notification.Add("You don't own this vehicle!", false);
			}
			else
			{
				_manager.Notification.Add("Transaction failed, please try again later!", false);
			}
		}
	}

    public void OnBuyIAP()
    {
        DoBuyIAP(_current.IAPId);
    }

    public override void OnBuyIAPCompleted(APIResponse r)
    {
        base.OnBuyIAPCompleted(r);

        // Only a successful purchase refreshes the centred paint's controls.
        if (r.IsResponseSuccess())
        {
            UpdateBuySellInfo(_current);
        }
    }

    protected override string GetActiveIAPItem()
    {
        // The centred item's IAP id is used when it has one; otherwise the base class decides.
        if (_current != null && !string.IsNullOrEmpty(_current.IAPId))
        {
            return _current.IAPId;
        }

        return base.GetActiveIAPItem();
    }

}
