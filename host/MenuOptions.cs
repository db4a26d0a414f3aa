/*
 * AddOptionsSheets builds the options, advanced options, controls, loading and exit sheets and
 * wires them into the Welcome sheet. It reads m.Welcome and m.Game, so it must run after BuildMenu
 * has made both. Options opens from Welcome along a camera path that it reverses on the way back,
 * and leads to advanced options through Next. Controls shares the start-engine clip with Welcome,
 * and one loading sheet serves both Welcome and controls. Each option list is a toggle group built
 * by OptionToggles, where a toggle's index doubles as its setting's value.
 */
using System;
using UnityEngine;

public static partial class Scenes
{
    // Toggle texts; a toggle's Tag int is its index, the value of InputMode / Quality / GearboxType.
    static readonly string[] InputTexts = { "Tilt", "Buttons", "Sliders" };
    static readonly string[] QualityTexts = { "Ultra", "High", "Medium", "Low" };
    static readonly string[] GearboxTexts = { "Automatic", "Manual", "Shifter" };

    /// <summary>The options, advanced options, controls, loading and exit sheets, and the
    /// Welcome fields that lead to them.</summary>
    static partial void AddOptionsSheets(MenuContext m)
    {
        WelcomeSheet w = m.Welcome;
        TweenVolume music = m.Game.GetComponent<TweenVolume>();

        OptionsSheet o = Sheet<OptionsSheet>(m, "Options");
        w.OptionsSheet = o;
        o.PrevSheet = w;
        // One camera path serves both directions: Welcome plays it forward, and Back plays it
        // reversed.
        o.PrevAnim = w.OptionsAnim = CameraPath(m, "ToOptions", 1f);
        o.ReversePrevAnim = true;
        o.MainLight = m.Game.MainLight;
        o.SelectedColor = Color.green;
        o.DeSelectedColor = Color.white;
        GameObject p = o.Objs[0];
        o.Music = Slider(p, "Music", o.OnMusicVolumeChanged);
        o.SoundFx = Slider(p, "SoundFx", o.OnSoundFXVolumeChanged);
        // Each list gets its own group number, 61 to 65, so a choice only unchecks toggles of the
        // same list; Traffic, in group 0, stands alone.
        o.PlayerInput = OptionToggles(p, "Input", 61, o.OnPlayerInputChanged, InputTexts);
        o.Quality = OptionToggles(p, "Quality", 62, o.OnGameQualityChanged, QualityTexts);
        o.Gearbox = OptionToggles(p, "Gearbox", 63, o.OnGearboxChanged, GearboxTexts);
        o.Traffic = Toggle(p, "Traffic", 0, 0, "No traffic", o.OnTrafficChanged);
        o.Development = Node("Development", p);
        Button(p, "Advanced", o.OnNextButton);
        Button(p, "Back", o.OnPrevButton);

        AdvOptionsSheet a = Sheet<AdvOptionsSheet>(m, "AdvOptions");
        o.NextSheet = a;
        a.PrevSheet = o;
        a.MainLight = m.Game.MainLight;
        p = a.Objs[0];
        a.SteeringSensitivity = Slider(p, "Steering", a.OnSensitivityChanged);
        a.SensitivityLbl = Label(a.SteeringSensitivity.gameObject, "Label");
        a.CargoWeight = Slider(p, "Cargo", a.OnCargoCoefChanged);
        a.CargoWeightLbl = Label(a.CargoWeight.gameObject, "Label");
        a.DayNightBtn = Button(p, "DayNight", a.OnDayNightButton);
        a.RainBtn = Button(p, "Rain", a.OnRainButton);
        a.ShadowsBtn = Button(p, "Shadows", a.OnShadowButton);
        a.MirrorsBtn = Button(p, "Mirrors", a.OnMirrorsButton);
        Button(p, "Back", a.OnPrevButton);

        ControlsSheet c = w.Controls = Sheet<ControlsSheet>(m, "Controls");
        c.SelectedColor = Color.green;
        c.DeSelectedColor = Color.white;
        c.StartEngine = w.StartEngine;
        p = c.Objs[0];
        c.PlayerInput = OptionToggles(p, "Input", 64, c.OnPlayerInputChanged, InputTexts);
        // Find looks up the node that OptionToggles has just made, so the label must be added
        // after it.
        c.SteeringLbl = Label(p.transform.Find("Input").gameObject, "Label");
        c.Gearbox = OptionToggles(p, "Gearbox", 65, c.OnGearboxChanged, GearboxTexts);
        c.GearboxLbl = Label(p.transform.Find("Gearbox").gameObject, "Label");
        Button(p, "Next", c.OnNextButton);

        LoadLevelSheet l = Sheet<LoadLevelSheet>(m, "Loading");
        l.MenuVolume = music;
        w.Loadlevel = c.Loadlevel = l;
        ExitGameSheet e = w.ExitGame = Sheet<ExitGameSheet>(m, "Exit");
        e.MenuVolume = music;
    }

    /// <summary>A node of one toggle group, one toggle per text, in the order of the texts.</summary>
    static UIToggle[] OptionToggles(GameObject parent, string name, int group, Action onChange, string[] texts)
    {
        GameObject n = Node(name, parent);
        var t = new UIToggle[texts.Length];
        // Index i becomes the tag value: in the quality list, Low gets 3.
        for (int i = 0; i < t.Length; i++) t[i] = Toggle(n, texts[i], group, i, texts[i], onChange);
        return t;
    }
}
