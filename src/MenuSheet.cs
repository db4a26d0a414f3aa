/*
 * Base class for menu screens. A sheet shows and hides its listed GameObjects, receives shared
 * references through Initialize and reacts to fade callbacks from MenuSheetManager. _sheetVisible
 * is true only between the end of fade-in and the next fade-out start or deactivation, and derived
 * sheets use it to ignore input during transitions. The Next and Prev buttons ask the manager to
 * switch sheets and play a camera animation only when the switch is accepted.
 */
using UnityEngine;

public class MenuSheet : MonoBehaviour
{
    public GameObject[] Objs;
    public MenuSheet NextSheet;
    public MenuSheet PrevSheet;
    public CameraPathAnimator NextAnim;
    public bool ReverseNextAnim = false;
    public CameraPathAnimator PrevAnim;
    public bool ReversePrevAnim = false;

    protected MenuSheetManager _manager;
    protected LocalPlayer _local;
    protected APIManager _api;
    protected bool _sheetVisible;
    protected GameDataProperties _data;

    protected virtual void Awake()
    {
        // The manager found in the hierarchy here is later replaced by the one passed to
        // Initialize, and every sheet starts hidden.
        _manager = GetComponentInParent<MenuSheetManager>();
        DeactivateSheet();
    }

    protected virtual void Start()
    {

    }

    protected virtual void Update()
    {

    }

    public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
    {
        _manager = mgr;
        _api = api;
        _local = local;
        _data = gd;
    }

    public virtual void ActivateSheet()
    {
        foreach (GameObject obj in Objs) obj.SetActive(true);
    }

    public virtual void DeactivateSheet()
    {
        foreach (GameObject obj in Objs) obj.SetActive(false);
        _sheetVisible = false;
    }

    public virtual void OnFadeInCompleted()
    {
        _sheetVisible = true;
    }

    public virtual void OnFadeInStarted()
    {

    }

    public virtual void OnFadeOutStarted()
    {
        // Input is ignored again as soon as the sheet starts to fade out.
        _sheetVisible = false;
    }

    public virtual void OnNextButton()
    {
        if (NextSheet)
        {
            // Without an animation the transition time is 0, which the manager replaces with its
            // default; with an animation, the fade lasts as long as the camera move.
            if (_manager.ActivateSheet(NextSheet, false, NextAnim != null ? NextAnim.animationDuration : 0.0f) && NextAnim)
            {
                if (ReverseNextAnim) NextAnim.PlayReverse(); else NextAnim.PlayForward();
            }
        }
    }

    public virtual void OnPrevButton()
    {
        if (PrevSheet)
        {
            if (_manager.ActivateSheet(PrevSheet, false, PrevAnim != null ? PrevAnim.animationDuration : 0.0f) && PrevAnim)
            {
                if (ReversePrevAnim) PrevAnim.PlayReverse(); else PrevAnim.PlayForward();
            }
        }
    }

    protected virtual void OnDestroy()
    {

    }
}
