/*
 * Fading dialog that offers help either for pay or free through ads. Show stores the three
 * callbacks, fills the labels and fades the dialog in from transparent. The first button pressed
 * runs its callback, and Hide fades the dialog out and deactivates it when the fade ends. _done
 * blocks further presses until the next Show.
 */
using UnityEngine;

public class HelpUI : MonoBehaviour
{
    public UILabel PayLbl;
    public UILabel AdLbl;

    private bool _done = false;
    private SSTools.Callback _onBuyCallback;
    private SSTools.Callback _onAdsCallback;
    private SSTools.Callback _onCancelCallback;

    public void OnBuyMoney()
    {
        if (_done)
            return;
        if (_onBuyCallback != null)
            _onBuyCallback();
        Hide();
    }

    public void OnBuyAds()
    {
        if (_done)
            return;
        if (_onAdsCallback != null)
            _onAdsCallback();
        Hide();
    }

    void Hide()
    {
        TweenAlpha ta = GetComponent<TweenAlpha>();
        // Deactivation waits for the reverse fade to finish, so the dialog does not vanish partway
        // through.
        ta.SetOnFinished(() =>
        {
            gameObject.SetActive(false);
        });
        ta.PlayReverse();
        _done = true;
    }

    public void OnBuyCancel()
    {
        if (_done)
            return;
        // Unlike the other two choices, cancel hides the dialog before invoking its callback.
        Hide();
        if (_onCancelCallback != null)
            _onCancelCallback();
    }

    public void Show(int adValue, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback)
    {
        _done = false;
        _onBuyCallback = buyMoneyCallback;
        _onAdsCallback = buyAdsCallback;
        _onCancelCallback = cancelCallback;
        gameObject.SetActive(true);
        AdLbl.text = ads ? "Free Help!" : "Free help not available!";
        PayLbl.text = "Pay $" + adValue;
        // The free-help button is disabled when ads are not available, matching the label text.
        AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;
        var ta = GetComponent<TweenAlpha>();
        // Clears the handler left by a previous Hide, which would otherwise deactivate the dialog
        // as soon as the fade-in finished.
        ta.onFinished.Clear();
        ta.value = 0f;
        ta.PlayForward();
    }
}
