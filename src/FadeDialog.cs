using UnityEngine;

/// <summary>
/// Base of the dialogs that fade in with their TweenAlpha when shown and out when closed (RateUI,
/// TollUI, BuyFuelUI, RewardUI), in the way of HelpUI and AddFundsUI.
/// </summary>
public class FadeDialog : MonoBehaviour
{
    protected bool _done;

    protected void FadeIn()
    {
        _done = false;
        gameObject.SetActive(true);
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.onFinished.Clear();
        ta.value = 0f;
        ta.PlayForward();
    }

    // Hides first, so the caller's callback may open another dialog; false when already closed.
    protected bool Close()
    {
        if (_done)
            return false;
        _done = true;
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.SetOnFinished(() => { gameObject.SetActive(false); });
        ta.PlayReverse();
        return true;
    }
}
