/*
 * Lets the player pick a steering input mode and a gearbox type from two toggle groups, where each
 * toggle carries a Tag whose IntValue is the enum value and whose StringValue is the label text.
 * ActivateSheet sets the toggles and labels from the local player's settings. The change handlers
 * write the picked values back and mark the sheet as changed. The Next button saves only if
 * something changed, then opens the load sheet with the world level set as the next level.
 */
using UnityEngine;

public class ControlsSheet : MenuSheet
{
    public UIToggle[] PlayerInput;
    public UIToggle[] Gearbox;
    public Color SelectedColor;
    public Color DeSelectedColor;
    public UILabel SteeringLbl;
    public UILabel GearboxLbl;
    public AudioClip StartEngine;
    public MenuSheet Loadlevel;

    private bool _changed;

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        // The toggle arrays are indexed by the enum's integer value, so each array needs an entry
        // at every used value, in enum order.
        PlayerInput[(int)_local.InputMode].value = true;
        Tag tag = PlayerInput[(int)_local.InputMode].GetComponent<Tag>();
        SteeringLbl.text = tag.StringValue;
        // eNone has no toggle to select, so it is turned into automatic first; this change to the
        // setting is only saved if a later toggle change sets _changed.
        if (_local.Gearbox == GearboxType.eNone) _local.Gearbox = GearboxType.eAutomatic;
        Gearbox[(int)_local.Gearbox].value = true;
        tag = Gearbox[(int)_local.Gearbox].GetComponent<Tag>();
        GearboxLbl.text = tag.StringValue;
    }

    public override void OnNextButton()
    {
        if (_changed) _local.Save(_data);
        NGUITools.PlaySound(StartEngine, 0.5f);
        CTSGlobals.NextLevelName = "IW_World";
        _manager.ActivateSheet(Loadlevel);
    }

    public void OnPlayerInputChanged()
    {
        // Until the fade-in completes, toggle callbacks are ignored, so the selection made in
        // ActivateSheet does not count as a user change.
        if (!_sheetVisible) return;

        UIToggle.current.gameObject.GetComponent<WidgetHelper>().Widgets[0].color = UIToggle.current.value ? this.SelectedColor : DeSelectedColor;
        // Both the toggle switched off and the one switched on call this handler, and only the one
        // switched on updates the setting and the label.
        if (!UIToggle.current.value) return;

        Tag tag = UIToggle.current.gameObject.GetComponent<Tag>();
        _local.InputMode = (InputMode)tag.IntValue;
        SteeringLbl.text = tag.StringValue;
        _changed = true;
    }

    public void OnGearboxChanged()
    {
        if (!_sheetVisible) return;

        UIToggle.current.gameObject.GetComponent<WidgetHelper>().Widgets[0].color = UIToggle.current.value ? this.SelectedColor : DeSelectedColor;
        if (!UIToggle.current.value) return;

        Tag tag = UIToggle.current.gameObject.GetComponent<Tag>();
        _local.Gearbox = (GearboxType)tag.IntValue;
        GearboxLbl.text = tag.StringValue;
        _changed = true;
    }
}
