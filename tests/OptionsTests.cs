/*
 * Drives the menu's options, advanced options, controls and exit sheets by tapping object paths
 * and running frames until a condition holds, then checks sliders, toggles, sprites, music volume,
 * main light, quality level and the prefs file, often across a restart. Started gives each test
 * the same starting point, with the connection note over and no notes recorded. Open waits for
 * both the target widget and Idle, because taps made during a fade-in are ignored. Each test takes
 * its game with `using`, so the game is disposed at the end, while Local, Runtime and the prefs
 * file are read as shared static state.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>Options, advanced options, controls and exit, and the rules they
/// rest on: nothing is saved without a change, changes made during a fade-in do not count, the mode
/// buttons cycle.</summary>
public class OptionsTests
{
    /// <summary>
    /// Each prefix ends in a slash so that a child name can be appended directly, e.g. Opt +
    /// "Music".
    /// </summary>
    const string Opt = "UIRoot/Sheets/Options/Panel/", Adv = "UIRoot/Sheets/AdvOptions/Panel/", Ctl = "UIRoot/Sheets/Controls/Panel/";

    // A started game: the Welcome sheet is shown, no fade runs and the start notes are over.
    static TestGame Started()
    {
        var g = new TestGame();
        g.WaitNote("Connected to server!");
        // Waiting for the notification label to empty as well as for Idle means that later notes
        // come only from the test's own taps.
        g.RunUntil(() => Idle && string.IsNullOrEmpty(Text("UIRoot/Notification/Label")));
        // Cleared so that exact-sequence checks, such as the two notes expected in the first test,
        // see no start-up notes.
        g.Notes.Clear();
        return g;
    }

    /// <summary>
    /// Idle needs both overlays quiet: a fade on either one still counts as a sheet that is not
    /// ready.
    /// </summary>
    static bool Idle => Still("Overlay") && Still("BlackOverlay");
    /// <summary>
    /// A fade is taken to be running while the overlay's TweenAlpha still has onFinished handlers,
    /// so an empty list means no fade is in progress.
    /// </summary>
    static bool Still(string overlay) => Runtime.FindByPath("UIRoot/" + overlay, true).GetComponent<TweenAlpha>().onFinished.Count == 0;

    // Taps path, then runs until `shown` is on screen and the sheet's fade-in is over.
    static void Open(TestGame g, string path, string shown)
    {
        Tap(path);
        g.RunUntil(() => Shown(shown) && Idle);
    }

    /// <summary>
    /// The invariant culture keeps the decimal point, so 0.8f is sent as "0.8" even on a machine
    /// whose culture would write "0,8".
    /// </summary>
    static void Slide(string path, float v) => HostGame.Command("slide " + path + " " + v.ToString(CultureInfo.InvariantCulture));
    static float Slider(string path) => Runtime.FindByPath(path).GetComponent<UISlider>().value;
    static bool On(string path) => Runtime.FindByPath(path).GetComponent<UIToggle>().value;
    static UISprite Sprite(string path) => Runtime.FindByPath(path).GetComponent<UISprite>();
    static AudioSource Music => GameObject.Find("_GameManager_").GetComponent<AudioSource>();
    static Light MainLight => GameObject.Find("MainLight").GetComponent<Light>();
    /// <summary>
    /// Unlike Slide, this uses the current culture with the "N" format (two decimals), so the
    /// expected label is built the same way the sheet formats it.
    /// </summary>
    static string Pct(float v) => v.ToString("N") + "%";

    [Fact]
    public void Options_ShowSavedSettings_ChangesApply_BackSavesForTheNextStart()
    {
        using var g = Started();
        // Gearbox is cleared first. The sheet still shows Automatic as selected, so no gearbox set
        // is treated as automatic.
        Local.Gearbox = GearboxType.eNone;
        Open(g, Welcome + "Options", Opt + "Music");
        Assert.Equal(0.4f, Slider(Opt + "Music"));
        Assert.Equal(0.4f, Slider(Opt + "SoundFx"));
        Assert.True(On(Opt + "Input/Tilt") && On(Opt + "Quality/Ultra") && On(Opt + "Gearbox/Automatic"));
        Assert.False(On(Opt + "Traffic"));

        Slide(Opt + "Music", 0.8f);
        Assert.Equal(0.8f, Music.volume);
        // A quality tap marks its choice green right away, but it changes neither the quality
        // level nor shadows until Back (see the checks after Open).
        Tap(Opt + "Quality/Low");
        Assert.Equal(Color.green, Sprite(Opt + "Quality/Low").color);
        // The Traffic toggle is the inverse of Local.Traffic: turning it on produces the note
        // "Traffic 'Off'", and after the restart Local.Traffic is false.
        Tap(Opt + "Traffic");
        g.WaitNote("Traffic 'Off'");
        Assert.Equal(new[] { "Low", "Traffic 'Off'" }, g.Notes);
        // The main light is still soft at this point, which shows that the Low choice has not been
        // applied yet.
        Assert.Equal(LightShadows.Soft, MainLight.shadows);
        Open(g, Opt + "Back", Welcome + "Version");
        // Low is quality level 0. Both it and the shadow change take effect only when the options
        // sheet is left by Back.
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Equal(LightShadows.None, MainLight.shadows);

        // The restart reloads the saved prefs, so the values checked after it prove what Back
        // wrote.
        g.Restart();
        g.RunUntil(() => Shown(Welcome + "Version") && Idle);
        Open(g, Welcome + "Options", Opt + "Music");
        Assert.Equal(0.8f, Slider(Opt + "Music"));
        Assert.True(On(Opt + "Quality/Low") && On(Opt + "Traffic"));
        Assert.False(Local.Traffic);
    }

    [Fact]
    public void AdvancedOptions_SlidersAndShadowMode_BackAppliesAndSaves()
    {
        using var g = Started();
        Open(g, Welcome + "Options", Opt + "Music");
        Open(g, Opt + "Advanced", Adv + "Steering");
        // The steering label is twice the slider as a percentage: 0.5 shows 100% and 0.75 shows
        // 150%, which matches SSensitivity 1.5. The cargo label is the slider as a percentage: 0.8
        // shows 80%.
        Assert.Equal(Pct(100), Text(Adv + "Steering/Label"));
        Assert.Equal(0.5f, Slider(Adv + "Steering"));
        Assert.Equal(Pct(50), Text(Adv + "Cargo/Label"));

        Slide(Adv + "Steering", 0.75f);
        Slide(Adv + "Cargo", 0.8f);
        Assert.Equal(Pct(150), Text(Adv + "Steering/Label"));
        Assert.Equal(Pct(80), Text(Adv + "Cargo/Label"));
        Assert.Equal(1.5f, Local.SSensitivity);
        // Shadows starts on its default sprite, so the first tap forces shadows on and the second
        // forces them off.
        Tap(Adv + "Shadows");
        Tap(Adv + "Shadows");
        g.WaitNote("Force Shadows Off");
        Assert.Equal("Shadows_Off", Sprite(Adv + "Shadows").spriteName);
        Assert.Equal(LightShadows.Soft, MainLight.shadows);
        // The forced-off shadow mode reaches the light only when Back is tapped on the advanced
        // sheet.
        Open(g, Adv + "Back", Opt + "Music");
        Assert.Equal(LightShadows.None, MainLight.shadows);

        g.Restart();
        g.RunUntil(() => Shown(Welcome + "Version") && Idle);
        Open(g, Welcome + "Options", Opt + "Music");
        Open(g, Opt + "Advanced", Adv + "Steering");
        Assert.Equal(Pct(150), Text(Adv + "Steering/Label"));
        Assert.Equal(Pct(80), Text(Adv + "Cargo/Label"));
        Assert.Equal("Shadows_Off", Sprite(Adv + "Shadows").spriteName);
    }

    [Fact]
    public void Controls_ChoicesAreSavedOnNext_ThenTheLoaderSceneLoads()
    {
        using var g = Started();
        // As in the options test, a cleared gearbox is shown as Automatic.
        Local.Gearbox = GearboxType.eNone;
        Open(g, Welcome + "Start", Ctl + "Next");
        Assert.Equal("Tilt", Text(Ctl + "Input/Label"));
        Assert.Equal("Automatic", Text(Ctl + "Gearbox/Label"));
        Assert.True(On(Ctl + "Input/Tilt") && On(Ctl + "Gearbox/Automatic"));

        // Controls choices update their labels and sprite colours immediately, with no fade to
        // wait for.
        Tap(Ctl + "Input/Buttons");
        Tap(Ctl + "Gearbox/Manual");
        Assert.Equal("Buttons", Text(Ctl + "Input/Label"));
        Assert.Equal("Manual", Text(Ctl + "Gearbox/Label"));
        Assert.Equal(Color.green, Sprite(Ctl + "Input/Buttons").color);
        Assert.Equal(Color.white, Sprite(Ctl + "Input/Tilt").color);
        // Held before Next so that the same AudioSource can still be checked after the Levelloader
        // scene loads.
        AudioSource music = Music;
        // Deleting the prefs first means the file exists afterwards only if Next saved the
        // choices.
        File.Delete(g.Prefs);
        Tap(Ctl + "Next");
        Assert.True(File.Exists(g.Prefs));
        // The next level name and the engine sound are set in the same call as the tap.
        Assert.Equal("StartEngine", Runtime.FindByPath("NGUI Sound").GetComponent<AudioSource>().lastOneShot.name);
        Assert.Equal("IW_World", CTSGlobals.NextLevelName);
        g.RunUntil(() => Shown("UIRoot/Sheets/Loading/Panel"));
        // The default volume is 0.4, so a value still above 0.3 while the Loading panel shows
        // means the fade-out has only started. It reaches 0 once Levelloader is the active scene.
        Assert.True(music.volume > 0.3f);
        g.RunUntil(() => Runtime.ActiveScene == "Levelloader");
        Assert.Equal(0f, music.volume);

        g.Restart();
        // One frame after the restart is enough for Local to hold the saved input mode and
        // gearbox.
        g.Frames(1);
        Assert.Equal(InputMode.eButtons, Local.InputMode);
        Assert.Equal(GearboxType.eManual, Local.Gearbox);
    }

    [Fact]
    public void Escape_FadesTheMusicOutOverOneSecond_ThenQuits()
    {
        using var g = Started();
        // A volume chosen in the options is where the fade-out starts.
        Open(g, Welcome + "Options", Opt + "Music");
        Slide(Opt + "Music", 0.8f);
        Open(g, Opt + "Back", Welcome + "Version");
        AudioSource music = Music;
        HostGame.Command("key Escape");
        g.RunUntil(() => Shown("UIRoot/Sheets/Exit/Panel"));
        // The Exit panel appears before the volume drops, so the fade starts from the chosen 0.8.
        Assert.Equal(0.8f, music.volume);
        g.Frames(30);
        // About half the fade has passed after 30 frames, so 0.8 should be near its half of 0.4.
        // The range 0.3 to 0.5 allows for frame timing, and quitting waits until the fade ends at
        // 0.
        Assert.InRange(music.volume, 0.3f, 0.5f);
        Assert.False(Runtime.QuitRequested);
        g.RunUntil(() => Runtime.QuitRequested);
        Assert.Equal(0f, music.volume);
    }

    [Fact]
    public void NothingIsSavedWithoutAChange()
    {
        using var g = Started();
        // A change survives a trip to the advanced sheet and is saved on Back; a later visit
        // without a change does not save again.
        File.Delete(g.Prefs);
        Open(g, Welcome + "Options", Opt + "Music");
        Slide(Opt + "Music", 0.8f);
        Open(g, Opt + "Advanced", Adv + "Steering");
        Open(g, Adv + "Back", Opt + "Music");
        // A pending change is not written when the advanced sheet's Back is tapped, only when the
        // options sheet's Back is tapped.
        Assert.False(File.Exists(g.Prefs));
        Open(g, Opt + "Back", Welcome + "Version");
        Assert.True(File.Exists(g.Prefs));
        File.Delete(g.Prefs);
        // A second round through every sheet with no change, including Controls Next and the scene
        // load, must leave the deleted file absent.
        Open(g, Welcome + "Options", Opt + "Music");
        Open(g, Opt + "Advanced", Adv + "Steering");
        Open(g, Adv + "Back", Opt + "Music");
        Open(g, Opt + "Back", Welcome + "Version");
        Open(g, Welcome + "Start", Ctl + "Next");
        Tap(Ctl + "Next");
        g.RunUntil(() => Runtime.ActiveScene == "Levelloader");
        Assert.False(File.Exists(g.Prefs));
    }

    [Fact]
    public void ChangesMadeWhileASheetFadesIn_DoNotCount()
    {
        using var g = Started();
        File.Delete(g.Prefs);
        Tap(Welcome + "Options");
        // Only Shown is awaited, not Idle, so the taps below land while the fade-in is still
        // running.
        g.RunUntil(() => Shown(Opt + "Music"));
        Slide(Opt + "Music", 0.9f);
        Tap(Opt + "Quality/Low");
        Tap(Opt + "Traffic");
        g.RunUntil(() => Idle);
        // Every tap was ignored: volume, quality, traffic and the Low sprite keep their defaults,
        // and no note appears.
        Assert.Equal(0.4f, Music.volume);
        Assert.Equal(0.4f, Local.MusicVolume);
        Assert.Equal(Quality.eVeryHigh, Local.GameQuality);
        Assert.True(Local.Traffic);
        Assert.Equal(Color.white, Sprite(Opt + "Quality/Low").color);
        Open(g, Opt + "Back", Welcome + "Version");

        Tap(Welcome + "Start");
        g.RunUntil(() => Shown(Ctl + "Next"));
        Tap(Ctl + "Input/Buttons");
        g.RunUntil(() => Idle);
        // The controls sheet ignores taps during its fade-in the same way.
        Assert.Equal("Tilt", Text(Ctl + "Input/Label"));
        Assert.Equal(InputMode.eTilt, Local.InputMode);
        Tap(Ctl + "Next");
        Assert.False(File.Exists(g.Prefs));
        Assert.Empty(g.Notes);
    }

    [Fact]
    public void ModeButtons_CycleThroughTheirModes_WithSpriteAndNote()
    {
        using var g = Started();
        Open(g, Welcome + "Options", Opt + "Music");
        Open(g, Opt + "Advanced", Adv + "Steering");
        // Each tuple gives the sprites and notes in tap order. The last entry is the starting
        // state, so one full cycle returns every button to where it began.
        var buttons = new (string name, string[] sprites, string[] notes)[]
        {
            ("DayNight", new[] { "Time_Day", "Time_Night", "Time_Auto" }, new[] { "Always day", "Always night", "Dynamic day/night cycle" }),
            ("Rain", new[] { "Clouds_Button", "Rain_Button" }, new[] { "No rain & no snow", "Dynamic rain & snow" }),
            ("Shadows", new[] { "Shadows_On", "Shadows_Off", "Default_Shadows" }, new[] { "Force Shadows On", "Force Shadows Off", "Default Shadows" }),
            ("Mirrors", new[] { "Mirrors_On", "Mirrors_Off", "Default_Mirrors" }, new[] { "Force Mirrors On", "Force Mirrors Off", "Default Mirrors" }),
        };
        foreach (var (name, sprites, notes) in buttons)
        {
            // Checks that the button starts on its final sprite, which is the state a full cycle
            // ends on.
            Assert.Equal(sprites[^1], Sprite(Adv + name).spriteName);
            foreach (string s in sprites)
            {
                Tap(Adv + name);
                Assert.Equal(s, Sprite(Adv + name).spriteName);
            }
            g.WaitNote(notes[^1]);
            // Only the last notes.Length notes are compared, because earlier buttons have already
            // added theirs.
            Assert.Equal(notes, g.Notes.GetRange(g.Notes.Count - notes.Length, notes.Length));
        }
        // After full cycles every mode is back to 0, so each button's starting (last) sprite
        // stands for mode 0.
        Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Local.DayNightType, Local.RainMode, Local.ShadowMode, Local.MirrorMode });
    }
}
