using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short notes shown one after another in Label, each for Duration seconds (important ones twice
/// as long) of unscaled time, so they run while the game is paused. Label holds the shown text,
/// empty when none is shown.
/// </summary>
public class SSNotification : MonoBehaviour
{
    public UILabel Label;
    public TweenAlpha Tween;
    public float Duration = 2f;

    private Queue<string> _texts = new Queue<string>();
    private Queue<float> _times = new Queue<float>();
    private float _left;
    private bool _shown;

    public void Add(string text, bool important)
    {
        _texts.Enqueue(text);
        _times.Enqueue(important ? Duration * 2f : Duration);
    }

    // Hides the shown note; all also drops the waiting ones.
    public void CancelActiveMessage(bool all)
    {
        if (all)
        {
            _texts.Clear();
            _times.Clear();
        }
        _left = 0f;
    }

    void Update()
    {
        _left -= Time.unscaledDeltaTime;
        if (_left > 0f)
            return;
        if (_texts.Count > 0)
        {
            Label.text = _texts.Dequeue();
            _left = _times.Dequeue();
            if (!_shown)
                Tween.PlayForward();
            _shown = true;
        }
        else if (_shown)
        {
            _shown = false;
            Label.text = string.Empty;
            Tween.PlayReverse();
        }
    }
}
