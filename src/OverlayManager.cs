using UnityEngine;

/// <summary>
/// Full-screen black widget faded by the TweenAlpha on it (alpha 0 clear, 1 black). Fading out
/// covers the screen, fading in uncovers it; DoCycle runs its first callback while it is black.
/// </summary>
public class OverlayManager : MonoBehaviour
{
    private bool _playing;
    private static OverlayManager _instance;

    public static OverlayManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    TweenAlpha Fade()
    {
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.from = 0f;
        ta.to = 1f;
        return ta;
    }

    public bool IsPlaying()
    {
        return _playing;
    }

    // Black counts as playing until the fade-in that follows has finished.
    public void SetBlack()
    {
        _playing = true;
        TweenAlpha ta = Fade();
        ta.enabled = false;
        ta.tweenFactor = 1f;
        ta.Sample(1f, true);
    }

    public void DoFadeOut(SSTools.Callback done)
    {
        Play(true, done);
    }

    public void DoFadeIn(SSTools.Callback done)
    {
        Play(false, done);
    }

    public void DoCycle(SSTools.Callback covered, SSTools.Callback done = null)
    {
        DoFadeOut(() =>
        {
            if (covered != null)
                covered();
            DoFadeIn(done);
        });
    }

    void Play(bool forward, SSTools.Callback done)
    {
        _playing = true;
        TweenAlpha ta = Fade();
        ta.SetOnFinished(() =>
        {
            _playing = false;
            if (done != null)
                done();
        });
        if (forward)
            ta.PlayForward();
        else
            ta.PlayReverse();
    }
}
