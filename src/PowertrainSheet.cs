/*
 * Lists the selected vehicle's engines in a scrolling grid, shows the centred engine on the
 * LCDEngine display, and buys engines through the server API or in-app purchases. ActivateSheet
 * resolves the vehicle, OnFadeInStarted rebuilds the grid and picks the engine to centre, and the
 * next Update lays out the grid and centres it. Each finished centring calls OnCenterFinished,
 * which highlights the item, refreshes the lock and buy controls in UpdateBuySellInfo and stores
 * the engine as _current. Centring on an owned engine makes it the vehicle's active engine, and
 * purchase replies update funds and ownership.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowertrainSheet : CTSMenuSheet 
{
    public GameObject MenuItemPrefab;
    public UIGrid Grid;
    public UICenterOnChild CoC;
    public UILabel ItemPrice;
    public UIButton BuySellBtn;
    public Color CenteredColor;
    public Color DefaultColor;
    public LCDEngine Engine;
    public GarageSheet Garage;

    /// <summary>
    /// Raised after a rebuild, so the next Update lays out the grid and centres it once.
    /// </summary>
    private bool _init;
    private Transform _initialCenterOn;
    private EngineProperties _current;
    private VehicleProperties _vehicle;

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
            // Anchors are refreshed before Reposition, so centring uses the grid's final
            // positions.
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
            // Items from a previous visit are destroyed immediately, so the new list is built into
            // an empty grid.
            DestroyImmediate(child.gameObject);
        }

        List<EngineProperties> engines = new List<EngineProperties>(_vehicle.Engines);
        // Sorts by unlock requirement, then price, then name: e.g. (1 job, $300) precedes (1 job,
        // $800), which precedes (4 jobs, $0).
        engines.Sort((x, y) =>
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

        foreach (EngineProperties value in engines)
        {
            GameObject o = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            UILabel lbl = o.GetComponentInChildren<UILabel>();
            lbl.text = value.Name;

            Tag tag = o.GetComponent<Tag>();
            tag.ObjectValue = value;

            // If no engine matches ActiveEngine, the first one is centred; a transform from an
            // earlier fill has been destroyed by now and counts as null.
            if (_initialCenterOn == null || _vehicle.ActiveEngine == value.ID)
            {
                _initialCenterOn = o.transform;
            }
        }

        _init = true;
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        // _vehicle is read by the grid fill and by the purchase callbacks.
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

        // Every label is reset before the centred one is highlighted.
        for (int i = 0; i < Grid.transform.childCount; i++)
        {
            Transform t = Grid.transform.GetChild(i);
            t.GetComponentInChildren<UILabel>().color = DefaultColor;
        }

        UILabel lbl = o.GetComponentInChildren<UILabel>();
        lbl.color = CenteredColor;

        EngineProperties ep = tag.ObjectValue as EngineProperties;
        UpdateBuySellInfo(ep);

        // _current changes only after UpdateBuySellInfo, which works from its parameter.
        _current = ep;
    }

    private void UpdateBuySellInfo(EngineProperties p)
    {
        // The item is locked when jobs are short, funds are short or the price is negative. For
        // example, UnlockValue 4, Jobs 4, Price 900 and Funds 600 is locked by funds alone.
        bool locked = p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0;
        UILabel lbl = BuySellBtn.GetComponentInChildren<UILabel>();
        if (p.Owned)
        {
            // Centring on an owned engine makes it the active engine.
            _vehicle.ActiveEngine = p.ID;
            lbl.text = "Owned";
            lbl.color = DefaultColor;
            ItemPrice.text = string.Empty;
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
            // The first unmet condition wins. UnlockValue 6 with 2 jobs and price 900 shows "4
            // jobs, $900"; with jobs met, price 900 and 600 funds shows "$300 needed".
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
                // Negative-price items with an IAPId show the store product's localized
                // description.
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

        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
        Locked.SetActive(locked && !p.Owned);
        BuySellBtn.isEnabled = !p.Owned && !locked;
        BuySellBtn.UpdateColor(true);

        // The LCD display shows the centred engine, whether or not it is owned.
        Engine.SetEngine(p);
    }

    public void OnBuySellButton()
    {
        // Stays disabled until the reply refreshes the centred engine's buy state.
        BuySellBtn.isEnabled = false;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Buys the centred engine for the active profile; BuyItemCallback handles the reply.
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
			// Looked up from the ID in the reply, so the purchase still lands on the right engine
			// if the user centred another one meanwhile.
			EngineProperties pp = _vehicle.GetEngine(id);
			pp.Owned = true;

			// ActiveEngine is set and saved before the refresh, which then sees the engine as
			// owned and shows "Owned".
			if (_current == pp)
			{
				_vehicle.ActiveEngine = _current.ID;
                _local.Save(_data);

				UpdateBuySellInfo(_current);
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
			EngineProperties pp = _vehicle.GetEngine(id);
			pp.Owned = false;

			// When the sold engine is centred, ActiveEngine is cleared to 0 and the controls are
			// refreshed to show it for sale.
			if (_current == pp)
			{
				_vehicle.ActiveEngine = 0;
				
				UpdateBuySellInfo(_current);
			}

            _local.Save(_data);
			_manager.Notification.Add("You sell your '" + pp.Name + "'", true);
			UpdateFunds();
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

        // Refreshes the centred engine's controls after every IAP reply, success or failure.
        UpdateBuySellInfo(_current);        
    }

    protected override string GetActiveIAPItem()
    {
        // Uses the centred engine's IAP id when it has one, falling back to the base class.
        if (_current != null && !string.IsNullOrEmpty(_current.IAPId))
        {
            return _current.IAPId;
        }

        return base.GetActiveIAPItem();
    }

}
