/*
 * Switches between menu sheets by fading through one of two overlay tweens. Switching away from an
 * existing sheet first plays the overlay in reverse; OnFadeOutCompleted then hides the old sheet,
 * shows the new one and plays the overlay forward. The very first switch skips the reverse play.
 * Only one transition runs at a time: while the overlay has a finished callback attached,
 * ActivateSheet refuses and returns false. A sheet queued through AutoActivateSheet is tried again
 * when the next fade-in ends.
 */
using UnityEngine;
using System.Collections;

public class MenuSheetManager : MonoBehaviour
{
    public TweenAlpha Overlay;
    public TweenAlpha BlackOverlay;
    public SSNotification Notification;

    private MenuSheet _active;
    private MenuSheet _prev;
    private MenuSheet _autoactivate;

    private TweenAlpha _activeOverlay;    
    private EventDelegate _fadeInEventDelegate;
    private EventDelegate _fadeOutEventDelegate;

    public float DefaultTransitionTime = 2.0f;

    public MenuSheet ActiveSheet { get { return _active; } }

    private void Start()
    {
        Overlay.gameObject.SetActive(true);
        BlackOverlay.gameObject.SetActive(true);

        // _activeOverlay starts as the black overlay at value 1, the same state the first
        // ActivateSheet sets before playing forward.
        BlackOverlay.value = 1.0f;
        _activeOverlay = BlackOverlay;
        _fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
        _fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
        
    }

    private void Update()
    {
        
    }

    private void OnFadeOutCompleted()
    {
        if (_prev)
        {
            _prev.DeactivateSheet();
        }

        if (_active)
        {          
            _active.ActivateSheet();
            _active.OnFadeInStarted();
        }

        // Swapping one delegate for the other keeps onFinished non-empty for the whole transition,
        // which is what makes ActivateSheet refuse until the fade-in ends.
        _activeOverlay.RemoveOnFinished(_fadeOutEventDelegate);
        _activeOverlay.SetOnFinished(_fadeInEventDelegate);
        StartCoroutine(StartFadeIn());
    }

    private IEnumerator StartFadeIn()
    {
        yield return new WaitForEndOfFrame();
        _activeOverlay.PlayForward();        
    }

    private void OnFadeInCompleted()
    {        
        if (_activeOverlay == BlackOverlay)
        {
            // The black overlay is disabled after its fade-in ends; ActivateSheet enables it again
            // when another black transition is requested.
            BlackOverlay.gameObject.SetActive(false);
        }

        _activeOverlay.RemoveOnFinished(_fadeInEventDelegate);

        if (_active)
        {
            _active.OnFadeInCompleted();
            // The queued sheet is cleared only if the switch is accepted; since the fade-in
            // delegate was just removed, the switch is normally accepted here.
            if (_autoactivate != null && ActivateSheet(_autoactivate))
            {
                _autoactivate = null;
            }
        }
    }

    public bool ActivateSheet(MenuSheet sheet, bool blackTransition = false, float transitionTime = 0f)
    {
        // Asking for the sheet that is already active reports success without any fade, even
        // during a transition.
        if (_active == sheet)
        {
            return true;
        }

        // A non-empty finished list means a fade is still running, so the caller gets false and
        // nothing changes.
        if (_activeOverlay.onFinished.Count > 0)
        {
            return false;
        }

        if (blackTransition)
        {
            BlackOverlay.gameObject.SetActive(true);
            _activeOverlay = BlackOverlay;
        }
        else
        {
            _activeOverlay = Overlay;
        }

        // Each fade gets half the time, so fade-out plus fade-in equals the requested time. For
        // example, 0.6 gives 0.3 each, and 0 or less uses DefaultTransitionTime (2.0 unless
        // changed, so 1.0 each).
        if (transitionTime <= 0f)
        {
            _activeOverlay.duration = DefaultTransitionTime / 2f;
        }
        else
        {
            _activeOverlay.duration = transitionTime / 2f;
        }

        _prev = _active;
        _active = sheet;
        if (_prev)
        {
            _activeOverlay.SetOnFinished(_fadeOutEventDelegate);
            _prev.OnFadeOutStarted();          
            // Setting the factor to 1 makes the reverse play run the full fade-out from its end.
            _activeOverlay.tweenFactor = 1.0f;
            _activeOverlay.PlayReverse();
            return true;
        }
        else
        {
            sheet.ActivateSheet();
            sheet.OnFadeInStarted();            
            _activeOverlay.SetOnFinished(_fadeInEventDelegate);
            _activeOverlay.value = 1.0f;
            _activeOverlay.PlayForward();
            return true;
        }      
    }

    public void AutoActivateSheet(MenuSheet sheet)
    {
        // A refused request is remembered and tried again after the next fade-in; only the most
        // recent refused sheet is kept.
        if (!ActivateSheet(sheet)) _autoactivate = sheet;
    }
}
