/*
 * Fades the menu music out over one second while this sheet fades in, then loads the Levelloader
 * scene once the fade-in has finished.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevelSheet : MenuSheet
{
    public TweenVolume MenuVolume;

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
        SceneManager.LoadScene("Levelloader");
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        MenuVolume.duration = 1.0f;
        MenuVolume.PlayReverse();
    }
}
