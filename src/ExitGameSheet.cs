/*
 * Quits the application once this sheet has faded in, fading the menu music out over one second
 * while the fade-in runs; setting the tween's end value to the current volume first makes the
 * reverse play start from the level now playing.
 */
using UnityEngine;

public class ExitGameSheet : MenuSheet
{
    public TweenVolume MenuVolume;

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
        Application.Quit();
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        MenuVolume.to = MenuVolume.audioSource.volume;
        MenuVolume.duration = 1.0f;
        MenuVolume.PlayReverse();
    }
}
