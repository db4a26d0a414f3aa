using UnityEngine;

/// <summary>
/// Rating prompt: OK rates the game (the server rewards it), Later closes the prompt.
/// </summary>
public class RateUI : FadeDialog
{
    public UILabel RewardLbl;

    private SSTools.Callback _onOkCallback;
    private SSTools.Callback _onLaterCallback;

    public void Show(int adValue, SSTools.Callback ok, SSTools.Callback later)
    {
        _onOkCallback = ok;
        _onLaterCallback = later;
        FadeIn();
        RewardLbl.text = "Rate us and get $" + adValue + "!";
    }

    public void OnOk()
    {
        if (Close() && _onOkCallback != null)
            _onOkCallback();
    }

    public void OnLater()
    {
        if (Close() && _onLaterCallback != null)
            _onLaterCallback();
    }
}
