using UnityEngine;

/// <summary>
/// Job reward screen: reward, distance, fuel, bonus and challenge progress. The bonus button asks
/// for an ad (UpdateAdStatus reports the outcome); OK closes it and passes the funds change
/// (reward + bonus + the ad value once the ad bonus is credited) as a boxed int.
/// </summary>
public class RewardUI : FadeDialog
{
    public UILabel RewardLbl;
    public UILabel DistanceLbl;
    public UILabel FuelLbl;
    public UILabel BonusLbl;
    public UILabel ChallengeLbl;
    public UILabel TotalLbl;
    public UILabel AdLbl;

    private int _change;
    private SSTools.CallbackArg _onOkCallback;
    private SSTools.Callback _onBonusAdCallback;

    public void Show(int adValue, bool ads, int reward, int distance, int fuel, int bonus, string objective,
        int total, int change, SSTools.CallbackArg ok, SSTools.Callback bonusAd)
    {
        _change = reward + bonus;
        _onOkCallback = ok;
        _onBonusAdCallback = bonusAd;
        FadeIn();
        RewardLbl.text = "$" + reward;
        DistanceLbl.text = distance + " km";
        FuelLbl.text = fuel.ToString();
        BonusLbl.text = "$" + bonus;
        ChallengeLbl.gameObject.SetActive(!string.IsNullOrEmpty(objective));
        ChallengeLbl.text = objective + ": " + total + " + " + change;
        TotalLbl.text = "$" + _change;
        UpdateAdStatus(ads, adValue, false);
    }

    // done: the ad bonus of adValue was credited; otherwise ready tells if an ad can be shown.
    public void UpdateAdStatus(bool ready, int adValue, bool done)
    {
        if (done)
        {
            _change += adValue;
            TotalLbl.text = "$" + _change;
        }
        AdLbl.text = done ? "Bonus $" + adValue + " added!" : ready ? "Watch ad for $" + adValue + "!" : "Bonus not available!";
        AdLbl.GetComponentInParent<UIButton>().isEnabled = ready && !done;
    }

    public void OnBonusAd()
    {
        if (_done)
            return;
        AdLbl.GetComponentInParent<UIButton>().isEnabled = false;
        if (_onBonusAdCallback != null)
            _onBonusAdCallback();
    }

    public void OnOk()
    {
        if (Close() && _onOkCallback != null)
            _onOkCallback(_change);
    }
}
