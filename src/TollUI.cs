using UnityEngine;

/// <summary>
/// Toll gate or ferry dialog: pay the price (the gate's share of the ad value), pass for free
/// after an ad when one is ready, or cancel.
/// </summary>
public class TollUI : FadeDialog
{
    public UILabel TitleLbl;
    public UILabel PayLbl;
    public UILabel AdLbl;

    private SSTools.Callback _onBuyCallback;
    private SSTools.Callback _onAdCallback;
    private SSTools.Callback _onCancelCallback;

    public void Show(int adValue, IWTollGate gate, bool ads, SSTools.Callback buy, SSTools.Callback ad, SSTools.Callback cancel)
    {
        _onBuyCallback = buy;
        _onAdCallback = ad;
        _onCancelCallback = cancel;
        FadeIn();
        TitleLbl.text = gate != null && gate.Ferry ? "Ferry ticket" : "Toll gate";
        PayLbl.text = "Pay $" + Mathf.RoundToInt(adValue * (gate != null ? gate.PriceInAdValue : 0f));
        AdLbl.text = ads ? "Free pass!" : "Free pass not available!";
        AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;
    }

    public void OnBuy()
    {
        Close(_onBuyCallback);
    }

    public void OnAd()
    {
        Close(_onAdCallback);
    }

    public void OnCancel()
    {
        Close(_onCancelCallback);
    }

    void Close(SSTools.Callback callback)
    {
        if (Close() && callback != null)
            callback();
    }
}
