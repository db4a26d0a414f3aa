/*
 * Modal panel that offers in-app fund packs and a free-funds ad. Show stores three callbacks,
 * fills in the labels and fades in. Each button handler fires its callback and fades out, and
 * _done blocks any further clicks until the next Show.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class AddFundsUI : MonoBehaviour {
  public GameObject[] BuyFundsBtn;
  public UILabel AdsLbl;

  private int _adValue;
  private bool _done;
  private SSTools.CallbackArg _onBuyCallback;
  private SSTools.Callback _onAdsCallback;
  private SSTools.Callback _onCancelCallback;

  void Hide() {
    TweenAlpha tween = GetComponent<TweenAlpha>();
    // The object is deactivated only after the reverse fade finishes; Show clears this handler so
    // it cannot fire after a fade-in.
    tween.SetOnFinished(delegate {
      gameObject.SetActive(false);
    });
    tween.PlayReverse();
    _done = true;
  }

  public void OnBuyCancel() {
    if (_done) {
      return;
    }

    Hide();

    if (_onCancelCallback != null) _onCancelCallback();
  }

  public void BuyFunds() {
    if (_done) {
      return;
    }

    // Passes the clicked button's name, which is also the product id used for its label in Show.
    if (_onBuyCallback != null) _onBuyCallback(UIButton.current.name);

    Hide();
  }

  public void BuyAds() {
    if (_done) {
      return;
    }

    if (_onAdsCallback != null) _onAdsCallback();

    Hide();
  }

  public void Show(int adValue, bool ads, SSTools.CallbackArg buyFundsCallback,
      SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback) {
    _done = false;

    _adValue = adValue;
    _onBuyCallback = buyFundsCallback;
    _onAdsCallback = buyAdsCallback;
    _onCancelCallback = cancelCallback;
    gameObject.SetActive(true);

    // The ad button is enabled only when ads are available and the value is positive.
    if (ads && (adValue > 0)) {
      AdsLbl.text = "Get Free $" + adValue + "!";
    } else {
      AdsLbl.text = "Sorry, free funds not available!";
    }
    AdsLbl.GetComponentInParent<UIButton>().isEnabled = ads && (adValue > 0);

    // buy labels
    foreach (GameObject gob in BuyFundsBtn) {
      UILabel label = gob.GetComponentInChildren<UILabel>();
      Product product = IAPManager.Instance.GetProduct(gob.name);
      // A button with no matching product keeps its existing label.
      if (product == null) {
        continue;
      }
      // The price shows as "???" until the biller is ready.
      if (CTSGlobals.BillerReady) {
        string price = product.metadata.localizedPriceString;
        label.text = "Buy " + product.metadata.localizedTitle + " (" + price + ")";
      } else {
        label.text = "Buy " + product.metadata.localizedTitle + " (???)";
      }
    }

    TweenAlpha tween = GetComponent<TweenAlpha>();
    tween.onFinished.Clear();

    tween.value = 0f;
    tween.PlayForward();
  }
}
