using UnityEngine;

/// <summary>
/// Rating prompt: OK rates the game (the server rewards it), Later closes the prompt.
/// </summary>
public class RateUI : MonoBehaviour
{
    public UILabel RewardLbl;

    private bool _done;
    private SSTools.Callback _onOkCallback;
    private SSTools.Callback _onLaterCallback;

    public void Show(int adValue, SSTools.Callback ok, SSTools.Callback later)
    {
        _done = false;
        _onOkCallback = ok;
        _onLaterCallback = later;
        gameObject.SetActive(true);
        RewardLbl.text = "Rate us and get $" + adValue + "!";
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.onFinished.Clear();
        ta.value = 0f;
        ta.PlayForward();
    }

    public void OnOk()
    {
        Close(_onOkCallback);
    }

    public void OnLater()
    {
        Close(_onLaterCallback);
    }

    // Hides first, so the callback may open another dialog.
    void Close(SSTools.Callback callback)
    {
        if (_done)
            return;
        _done = true;
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.SetOnFinished(() => { gameObject.SetActive(false); });
        ta.PlayReverse();
        if (callback != null)
            callback();
    }
}
