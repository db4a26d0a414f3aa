using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Store sheet: lists the store's products with their prices and centres on DefaultItem. Buy takes
/// the centred product through the store, or through the server when it is a free offer; back
/// returns to the sheet that opened the shop.
/// </summary>
public class ShopSheet : CTSMenuSheet
{
    public GameObject MenuItemPrefab;
    public UIGrid Grid;
    public UICenterOnChild CoC;
    public UILabel ItemPrice;
    public UIButton BuyBtn;
    public Color CenteredColor;
    public Color DefaultColor;

    private bool _init;
    private string _defaultItem;
    private Transform _initialCenterOn;
    private Product _current;

    public string DefaultItem
    {
        set { _defaultItem = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        CoC.onFinished += OnCenterFinished;
    }

    protected override void Update()
    {
        base.Update();
        // Centred one frame after the items are rebuilt, as the item sheets do.
        if (_init)
        {
            _init = false;
            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        foreach (Transform t in Grid.GetChildList())
            DestroyImmediate(t.gameObject);
        _current = null;
        _initialCenterOn = null;
        ItemPrice.text = "Shop not ready!";
        BuyBtn.isEnabled = false;
        if (!IAPManager.Instance.Ready)
            return;
        foreach (Product p in IAPManager.Instance.AllProducts)
        {
            GameObject o = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            o.GetComponentInChildren<UILabel>().text = p.metadata.localizedTitle;
            o.GetComponent<Tag>().ObjectValue = p;
            if (_initialCenterOn == null || p.definition.id == _defaultItem)
                _initialCenterOn = o.transform;
        }
        _init = _initialCenterOn != null;
    }

    private void OnCenterFinished()
    {
        GameObject o = CoC.centeredObject;
        Tag tag = o != null ? o.GetComponent<Tag>() : null;
        if (tag == null)
            return;
        foreach (Transform t in Grid.GetChildList())
            t.GetComponentInChildren<UILabel>().color = DefaultColor;
        o.GetComponentInChildren<UILabel>().color = CenteredColor;
        _current = tag.ObjectValue as Product;
        UpdateBuyInfo();
    }

    // Owned store-only products (vehicles, items, no ads) cannot be bought again; funds packs
    // (consumables) can, although a purchase adds their id to the player's purchases too.
    private void UpdateBuyInfo()
    {
        string id = _current.definition.id;
        bool owned = _current.definition.type == ProductType.NonConsumable && _local.IsIap(id);
        ItemPrice.text = owned ? "Owned" : _local.IsFreeIap(id) ? "Free!" : _current.metadata.localizedPriceString;
        BuyBtn.isEnabled = !owned;
    }

    public void OnBuyButton()
    {
        if (_current == null)
            return;
        if (_local.IsFreeIap(_current.definition.id))
            MenuGameManager.Instance.RegisterFreeIap(_current.definition.id);
        else
            DoBuyIAP(_current.definition.id);
    }

    public override void OnBuyIAPCompleted(APIResponse r)
    {
        base.OnBuyIAPCompleted(r);
        if (_current != null)
            UpdateBuyInfo();
    }
}
