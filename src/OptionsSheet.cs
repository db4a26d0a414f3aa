/*
 * Binds the options menu's sliders and toggles to the settings held in _local. ActivateSheet
 * copies the stored values onto the controls. The change handlers write each user edit back and
 * mark the sheet dirty, and OnPrevButton applies and saves the batch on leaving. Every handler
 * ignores events while _sheetVisible is false. The quality captured on activation is compared on
 * exit, so the render quality level and main light shadows are reapplied only when the quality
 * choice moved.
 */
using UnityEngine;

public class OptionsSheet : MenuSheet
{
    public UISlider Music;
    public UISlider SoundFx;
    public UIToggle[] PlayerInput;
    public UIToggle[] Quality;
    public UIToggle[] Gearbox;
    public UIToggle Traffic;
    public GameObject Development;
    public Color SelectedColor;
    public Color DeSelectedColor;
    public Light MainLight;

    /// <summary>
    /// Set by any handler that edits a setting; OnPrevButton applies and saves only when it is
    /// true.
    /// </summary>
    private bool _changed;
    private AudioSource _menuAudio;
    /// <summary>
    /// The quality at activation, compared with the current choice in OnPrevButton.
    /// </summary>
    private global::Quality _quality;

	protected override void Start()
	{
        base.Start();
                
        // The development object is shown only when CTSGlobals.Beta is true.
        Development.SetActive(CTSGlobals.Beta);
	}
	
	// Update is called once per frame
	protected override void Update () 
    {
        base.Update();
	}

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        // Set current selection
        Music.value = _local.MusicVolume;
        SoundFx.value = _local.SoundFxVolume;
        // Toggle arrays are indexed by enum value, so each array's order must match its enum; e.g.
        // an InputMode value of 1 selects PlayerInput[1].
        PlayerInput[(int)_local.InputMode].value = true;
        Quality[(int)_local.GameQuality].value = true;

        // eNone has no toggle of its own, so the automatic toggle is shown selected while the
        // stored value stays eNone until the user picks one.
        if (_local.Gearbox == GearboxType.eNone)
        {
            this.Gearbox[(int)GearboxType.eAutomatic].value = true;
        }
        else
        {
            this.Gearbox[(int)_local.Gearbox].value = true; 
        }
            
        _quality = _local.GameQuality;
        // The traffic toggle is inverted: checked means traffic is off.
        Traffic.value = !_local.Traffic;
    }

    public override void OnPrevButton()
    {
        base.OnPrevButton();

        if (_changed)
        {
            if (_quality != _local.GameQuality)
            {
                // Low maps to quality level 0 and every other value to 1; the true argument also
                // applies the costly changes such as anti-aliasing.
                QualitySettings.SetQualityLevel(_local.GameQuality == global::Quality.eLow ? 0 : 1, true);
                // Shadows follow _local.IsShadows() rather than the quality enum directly.
                MainLight.shadows = _local.IsShadows() ? LightShadows.Soft : LightShadows.None;                
            }

            TweenVolume tv = GetMenuAudio().GetComponent<TweenVolume>();
            if (tv != null)
            {
                // Updates the tween's full volume (its to value) so a later fade starts from the new
                // music level, not the old one.
                tv.to = _local.MusicVolume;
            }

            _local.Save(_data);
            // Cleared here, not on entry: coming back from the advanced sheet keeps this visit's changes.
            _changed = false;
        }
        
    }

    public void OnMusicVolumeChanged()
    {
        if (_sheetVisible)
        {
            _changed = true;
            // The slider raising the event supplies the value, and the menu music follows it at
            // once rather than on exit.
            _local.MusicVolume = UIProgressBar.current.value;
            GetMenuAudio().volume = _local.MusicVolume;
        }

    }

    public void OnSoundFXVolumeChanged()
    {
        if (_sheetVisible)
        {
            _changed = true;
            _local.SoundFxVolume = UIProgressBar.current.value;
        }
    }

    public void OnPlayerInputChanged()
    {

        if (!_sheetVisible)
        {
            return;
        }

        // The toggle's first helper widget is recoloured for both checked and unchecked events.
        // Only the newly checked toggle of the group goes on to write the setting, with its Tag
        // supplying the enum value and the notification text.
        UIToggle toggle = UIToggle.current;
        UIWidget w = toggle.GetComponent<WidgetHelper>().Widgets[0];

        w.color = toggle.value ? SelectedColor : DeSelectedColor;

        if (!toggle.value)
        {
            return;
        }

        Tag tag = toggle.GetComponent<Tag>();
        _local.InputMode = (InputMode)tag.IntValue;

        _manager.Notification.Add(tag.StringValue, false);

        _changed = true;

    }

    public void OnGameQualityChanged()
    {
        if (!_sheetVisible)
        {
            return;
        }

        UIToggle toggle = UIToggle.current;
        UIWidget w = toggle.GetComponent<WidgetHelper>().Widgets[0];

        w.color = toggle.value ? SelectedColor : DeSelectedColor;

        if (!toggle.value)
        {
            return;
        }

        Tag tag = toggle.GetComponent<Tag>();
        _local.GameQuality = (global::Quality)tag.IntValue;

        _manager.Notification.Add(tag.StringValue, false);

        // Low quality also switches shadows and mirrors to mode 0; other qualities leave those
        // modes as they were.
        if (_local.GameQuality == global::Quality.eLow)
        {
            _local.ShadowMode = 0;
            _local.MirrorMode = 0;
        }
        _changed = true;
    }

    public void OnGearboxChanged()
    {
        if (!_sheetVisible)
        {
            return;
        }

        UIToggle toggle = UIToggle.current;
        UIWidget w = toggle.GetComponent<WidgetHelper>().Widgets[0];

        w.color = toggle.value ? SelectedColor : DeSelectedColor;

        if (!toggle.value)
        {
            return;
        }

        Tag tag = toggle.GetComponent<Tag>();
        _local.Gearbox = (GearboxType)tag.IntValue;

        _manager.Notification.Add(tag.StringValue, false);

        _changed = true;
    }


    private AudioSource GetMenuAudio()
    {
        if (_menuAudio == null)
        {
            // Looked up by name once and cached, so later calls reuse the found source.
            _menuAudio = GameObject.Find("_GameManager_").GetComponent<AudioSource>();

        }
        return _menuAudio;
    }

    public void OnTrafficChanged()
    {
        if (!_sheetVisible)
        {
            return;
        }

        UIToggle toggle = UIToggle.current;
        UIWidget w = toggle.GetComponent<WidgetHelper>().Widgets[0];

        w.color = toggle.value ? SelectedColor : DeSelectedColor;

        _changed = true;

        // Inverted as in ActivateSheet: a checked toggle stores Traffic as false and reports
        // "Off".
        _local.Traffic = !toggle.value;
        if (_local.Traffic)
        {
            _manager.Notification.Add("Traffic 'On'", false);
        }
        else
        {
            _manager.Notification.Add("Traffic 'Off'", false);
        }
    }
}
