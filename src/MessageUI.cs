using UnityEngine;

/// <summary>
/// The modal message panel of MessageManager: the text, the caption of its button and an
/// optional second button shown only when the message has a second callback.
/// </summary>
public class MessageUI : MonoBehaviour
{
    public UILabel TextLbl;
    public UILabel ButtonLbl;
    public GameObject OtherBtn;

    private bool _done = true;

    public void Show(string text, string button, bool other)
    {
        _done = false;
        gameObject.SetActive(true);
        TextLbl.text = text;
        ButtonLbl.text = button;
        if (OtherBtn)
            OtherBtn.SetActive(other);
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.onFinished.Clear();
        ta.value = 0f;
        ta.PlayForward();
    }

    public void Hide()
    {
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.SetOnFinished(() => { gameObject.SetActive(false); });
        ta.PlayReverse();
    }

    public void OnOk()
    {
        Close(false);
    }

    public void OnOther()
    {
        Close(true);
    }

    void Close(bool other)
    {
        if (_done)
            return;
        _done = true;
        MessageManager.Instance.Close(other);
    }
}
