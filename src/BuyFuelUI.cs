using UnityEngine;

/// <summary>
/// Fuel dialog: fills the tank with the whole units that fit, paid from funds at the fuel price,
/// or takes the units the ad value buys (at most what fits) for free after an ad. The amounts go
/// to the callbacks as boxed ints.
/// </summary>
public class BuyFuelUI : FadeDialog
{
    public UILabel AmountLbl;
    public UILabel PayLbl;
    public UILabel AdLbl;

    private int _amount;
    private int _adAmount;
    private SSTools.CallbackArg _onBuyCallback;
    private SSTools.CallbackArg _onAdCallback;
    private SSTools.Callback _onCancelCallback;

    public void Show(float tank, float fuel, float price, int adValue, bool ads,
        SSTools.CallbackArg buy, SSTools.CallbackArg ad, SSTools.Callback cancel)
    {
        _onBuyCallback = buy;
        _onAdCallback = ad;
        _onCancelCallback = cancel;
        FadeIn();

        _amount = Mathf.Max(0, Mathf.FloorToInt(tank - fuel));
        _adAmount = price > 0f ? Mathf.Min(_amount, Mathf.FloorToInt(adValue / price)) : _amount;
        AmountLbl.text = "Tank " + Mathf.RoundToInt(fuel) + " / " + Mathf.RoundToInt(tank);
        PayLbl.text = "Buy " + _amount + " for $" + Mathf.CeilToInt(_amount * price);
        PayLbl.GetComponentInParent<UIButton>().isEnabled = _amount > 0;
        ads = ads && _adAmount > 0;
        AdLbl.text = ads ? "Get " + _adAmount + " for free!" : "Free fuel not available!";
        AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;
    }

    public void OnBuy()
    {
        if (Close() && _onBuyCallback != null)
            _onBuyCallback(_amount);
    }

    public void OnAd()
    {
        if (Close() && _onAdCallback != null)
            _onAdCallback(_adAmount);
    }

    public void OnCancel()
    {
        if (Close() && _onCancelCallback != null)
            _onCancelCallback();
    }
}
