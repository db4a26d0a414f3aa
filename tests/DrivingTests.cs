/*
 * Tests for driving the truck through the TestGame harness. Each test starts a world with
 * StartWorld, applying any player settings in a setup callback. Input goes in as HostGame.Command
 * strings (press, release, tilt, slide, axis, button, pad), and time is advanced with Frames or
 * RunUntil. Results are read back from the drivetrain, the vehicle input manager, UI labels and
 * sprite colours. The static accessors re-read Game.VIM on every call, so they follow the world
 * started last; the gear test starts three worlds in turn and relies on this. Steps within a test
 * depend on order, for example stopping before reverse is requested.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>Driving, and lights, cameras and wipers, and the rules they rest on: input
/// modes, gear requests, cruise control, turn signals, camera modes.</summary>
public class DrivingTests
{
    /// <summary>
    /// Both prefixes end in a slash, so callers append a control name directly, as in Tilt +
    /// "Accel".
    /// </summary>
    const string Menu = "UI/Menu/", Tilt = "UI/Tilt/";

    /// <summary>
    /// A property rather than a field, so that after another Start in the same test VIM and Dt
    /// refer to the new world's truck.
    /// </summary>
    static VehicleInputManager VIM => Game.VIM;
    static Drivetrain Dt => VIM.Drivetrain;
    static VehicleProperties Vehicle => Data.GetVehicle(3);
    /// <summary>
    /// Several tests read a button's on or off state through this colour: white when off, green or
    /// blue when on.
    /// </summary>
    static Color Colour(string path) => Runtime.FindByPath(path, true).GetComponent<UISprite>().color;
    /// <summary>
    /// Splitting on ';' lets one InlineData string carry several commands; an empty string still
    /// yields one empty element, which is sent as a command.
    /// </summary>
    static void Cmd(string lines) { foreach (string l in lines.Split(';')) HostGame.Command(l); }

    /// <summary>The menu connected to the server, then the world entered as the loading sheet does
    /// it, with the player's settings made in setup.</summary>
    static TestGame Start(Action setup = null) => StartWorld(g => setup?.Invoke());

    /// <summary>
    /// The defaults press and release the tilt layout's brake button; the input-mode test passes
    /// its own press commands and an empty release.
    /// </summary>
    static void Brake(TestGame g, string press = "press " + Tilt + "Brake", string release = "release " + Tilt + "Brake")
    {
        Cmd(press);
        // Waits for an exact zero, so the drivetrain must settle to 0 rather than merely approach
        // it.
        g.RunUntil(() => Dt.velo == 0f);
        Cmd(release);
    }

    [Fact]
    public void TiltAndPedals_DriveTheTruck_SpeedFuelExhaustDistance_EngineAndHorn()
    {
        using var g = Start();
        Assert.True(Shown(Tilt + "Accel"));
        Assert.False(Shown("UI/Buttons") || Shown("UI/Sliders"));
        Assert.Equal("1", Text(Tilt + "Gear"));
        Assert.Equal("STOP", Text(Tilt + "Engine/Label"));
        // Baselines taken before driving: the fuel drop, the heading change and the distance are
        // all measured from these.
        float fuel = VIM.GetFuelLevel(), heading = Truck.transform.eulerAngles.y;
        Vector3 start = Truck.transform.position;

        // Tilted a little to the right, throttle held: the truck speeds up, shifts up and turns right.
        HostGame.Command("tilt 0.1");
        HostGame.Command("press " + Tilt + "Accel");
        g.RunUntil(() => Dt.FakeVeloKmh > 25f);
        Assert.Equal(Mathf.RoundToInt(Dt.FakeVeloKmh).ToString(), Text(Menu + "Speed"));
        Assert.Equal("2", Text(Tilt + "Gear"));
        Assert.InRange(Truck.transform.eulerAngles.y - heading, 1f, 90f);
        Assert.True(Truck.transform.position.x > start.x + 10f);
        // The consumed counter must match the drop in level to two decimals.
        Assert.Equal(fuel - VIM.GetFuelLevel(), VIM.GetFuelConsumed(), 2);
        Assert.True(VIM.GetFuelConsumed() > 0f);
        UISprite gauge = Runtime.FindByPath(Menu + "FuelGauge/Fuel").GetComponent<UISprite>();
        // The gauge fill is the level over 400; for example, 200 litres gives 0.5.
        Assert.Equal(VIM.GetFuelLevel() / 400f, gauge.fillAmount, 4);
        Assert.Equal(SSTools.darkgreen, gauge.color);
        ParticleSystem smoke = VIM.Exhausts.Single();
        // The exhaust emission follows the engine speed at 0.012 per rpm; for example, 1000 rpm
        // gives 12.
        Assert.Equal(Dt.rpm * 0.012f, smoke.emissionRate, 2);
        Assert.True(Dt.rpm > Dt.minRPM);
        // The travel distance is checked against the straight-line displacement scaled by
        // 6000/108, within 60; for example, 27 m gives 1500.
        Assert.Equal(Mathf.RoundToInt((Truck.transform.position - start).magnitude * 6000f / 108f), VIM.TravelDistance, 60f);
        HostGame.Command("release " + Tilt + "Accel");
        HostGame.Command("tilt 0");
        Brake(g);
        Assert.Equal("0", Text(Menu + "Speed"));

        // The gauge's bands as the tank empties.
        VIM.AddFuel(0.35f * 400f - VIM.GetFuelLevel());
        // One frame lets the gauge pick up the new level before its colour is read.
        g.Frames(1);
        Assert.Equal(Color.yellow, gauge.color);
        VIM.AddFuel(-0.1f * 400f);
        g.Frames(1);
        Assert.Equal(SSTools.orange, gauge.color);

        // Stopped, the engine button kills the engine, then cranks it again.
        HostGame.Command("press " + Tilt + "Engine");
        // The truck was brought to a standstill above, before the engine button is pressed.
        g.RunUntil(() => Dt.rpm == 0f);
        HostGame.Command("release " + Tilt + "Engine");
        g.Frames(1);
        Assert.Equal("START", Text(Tilt + "Engine/Label"));
        HostGame.Command("press " + Tilt + "Engine");
        // Two frames let the engine crank up to at least its idle speed.
        g.Frames(2);
        Assert.True(Dt.rpm >= Dt.minRPM);
        HostGame.Command("release " + Tilt + "Engine");
        g.Frames(1);
        Assert.Equal("STOP", Text(Tilt + "Engine/Label"));

        // The horn plays while held.
        HostGame.Command("press " + Tilt + "Horn");
        // Checked with no frame in between: the press starts the looping horn at once, and the
        // release stops it at once.
        Assert.True(VIM.HornAudio.isPlaying && VIM.HornAudio.loop);
        HostGame.Command("release " + Tilt + "Horn");
        Assert.False(VIM.HornAudio.isPlaying);
    }

    [Fact]
    public void HeadlightsAndBeam_CameraButton_Wipers()
    {
        using var g = Start(() => Local.DayNightType = 1);
        string truck = Truck.name + "/";
        Assert.False(Shown(truck + "LowBeam") || Shown(Menu + "Beam"));
        // Each tap toggles the lights; the beam button is shown only while they are on.
        Tap(Menu + "Headlights");
        Assert.True(Shown(truck + "LowBeam") && Shown(Menu + "Beam"));
        Assert.Equal(Color.green, Colour(Menu + "Headlights"));
        Assert.Equal("LOW", Text(Menu + "Beam/Label"));
        Tap(Menu + "Beam");
        Assert.Equal("HIGH", Text(Menu + "Beam/Label"));
        Assert.True(Shown(truck + "HighBeam") && !Shown(truck + "LowBeam"));
        Tap(Menu + "Headlights");
        Assert.False(Shown(truck + "HighBeam") || Shown(Menu + "Beam"));
        Assert.Equal(Color.white, Colour(Menu + "Headlights"));
        // Back on, the lights keep the chosen beam.
        Tap(Menu + "Headlights");
        Assert.True(Shown(truck + "HighBeam"));

        // The camera button steps through the truck's four cameras, the label counting from 1.
        const string cam = Menu + "Camera/DriverCamera";
        // The follow camera is the default and shows as 3; the four taps wrap from 4 back to 1,
        // giving "4123".
        Assert.Equal("3", Text(cam + "/Label"));
        string seen = "";
        for (int i = 0; i < 4; i++)
        {
            Tap(cam);
            seen += Text(cam + "/Label");
        }
        Assert.Equal("4123", seen);

        // The wipers: slow (green), fast (blue), off (white).
        string colours = "";
        for (int i = 0; i < 3; i++)
        {
            Tap(Menu + "Wipers");
            Color c = Colour(Menu + "Wipers");
            // Any other colour becomes '?', so an unexpected state fails the string comparison.
            colours += c == Color.green ? "G" : c == Color.blue ? "B" : c == Color.white ? "W" : "?";
        }
        Assert.Equal("GBW", colours);
    }

    /// <summary>
    /// Each row gives the mode, the commands that drive and steer, the commands that brake, and
    /// pad-only button commands; an empty last value ends the test after braking.
    /// </summary>
    [Theory]
    [InlineData("Buttons", "press UI/Buttons/Accel;press UI/Buttons/Right", "release UI/Buttons/Accel;release UI/Buttons/Right;press UI/Buttons/Brake", "")]
    [InlineData("Sliders", "press UI/Sliders/Accelerator;slide UI/Sliders/Accelerator 1;press UI/Sliders/Steering;slide UI/Sliders/Steering 0.9", "slide UI/Sliders/Steering 0.5;slide UI/Sliders/Accelerator 0", "")]
    [InlineData("Pad", "axis ThrottleAxis 1;axis SteeringAxis 0.6", "axis ThrottleAxis -1;axis SteeringAxis 0;axis BrakeAxis 1", "button DirLeft down;button Horn down")]
    public void InputModes_ButtonsSlidersAndGamepad_DriveSteerAndBrake(string mode, string drive, string brake, string pad)
    {
        using var g = Start(() =>
        {
            // The gamepad is selected by a host command rather than by an input mode.
            if (mode == "Pad") HostGame.Command("pad Pad");
            else Local.InputMode = mode == "Buttons" ? InputMode.eButtons : InputMode.eSliders;
        });
        // Joins the names of the on-screen control sets that are shown: exactly the chosen one for
        // Buttons or Sliders, and none for the pad.
        Assert.Equal(mode == "Pad" ? "" : mode, string.Concat(new[] { "Tilt", "Buttons", "Sliders" }.Where(m => Shown("UI/" + m))));
        float heading = Truck.transform.eulerAngles.y;
        Cmd(drive);
        g.RunUntil(() => Dt.velo > 3f);
        // A heading increase of 0.5 to 90 degrees shows that the steering input took effect.
        Assert.InRange(Truck.transform.eulerAngles.y - heading, 0.5f, 90f);
        // An empty release leaves the brake input as it is once the truck has stopped.
        Brake(g, brake, "");
        Assert.Equal(0f, Dt.velo);
        if (pad == "") return;
        // The pad's buttons: a turn signal and the horn.
        Cmd(pad);
        // One frame lets the pad's button presses reach the signals and the horn.
        g.Frames(1);
        Assert.True(Truck.GetComponent<TurnSignals>().Left);
        Assert.True(VIM.HornAudio.isPlaying);
        HostGame.Command("button Horn up");
        g.Frames(1);
        Assert.False(VIM.HornAudio.isPlaying);
    }

    [Fact]
    public void Gamepad_Automatic_BrakeHeldAtStandstillBacksUp_ThrottleDrivesForwardAgain()
    {
        using var g = Start(() => HostGame.Command("pad Pad"));
        Cmd("axis BrakeAxis 1");
        // With the truck already at rest, holding the brake axis alone must make the velocity
        // negative.
        g.RunUntil(() => Dt.velo < -1f, 300);
        // The brake axis is set to -1 to let it go, before the throttle drives the truck forward
        // again.
        Cmd("axis BrakeAxis -1;axis ThrottleAxis 1");
        g.RunUntil(() => Dt.velo > 1f, 300);
    }

    [Fact]
    public void GearRequests_AutomaticFirstOrReverseGuardedWhileMoving_ManualAndShifterStep()
    {
        // Automatic: up from first does nothing; down asks for reverse, refused while rolling on.
        using var g = Start();
        // In automatic, a request for a gear up from first changes nothing.
        Tap(Tilt + "GearUp");
        g.Frames(2);
        Assert.Equal("1", Text(Tilt + "Gear"));
        HostGame.Command("press " + Tilt + "Accel");
        g.RunUntil(() => Dt.velo > 2f);
        HostGame.Command("release " + Tilt + "Accel");
        Tap(Tilt + "GearDown");
        g.Frames(2);
        // A request for reverse while rolling forward sets grindGears and is refused, so the label
        // stays at 1.
        Assert.True(Dt.grindGears);
        Assert.Equal("1", Text(Tilt + "Gear"));
        // Only once the truck stands still does the same request select reverse.
        Brake(g);
        Tap(Tilt + "GearDown");
        g.Frames(2);
        Assert.Equal("R", Text(Tilt + "Gear"));
        HostGame.Command("press " + Tilt + "Accel");
        g.RunUntil(() => Dt.velo < -1.5f);
        HostGame.Command("release " + Tilt + "Accel");
        // Rolling backward, first may be taken.
        Tap(Tilt + "GearUp");
        g.Frames(2);
        Assert.Equal("1", Text(Tilt + "Gear"));

        // Manual: down steps to neutral, then reverse.
        using var m = Start(() => Local.Gearbox = GearboxType.eManual);
        Tap(Tilt + "GearDown");
        m.Frames(2);
        Assert.Equal("N", Text(Tilt + "Gear"));
        Tap(Tilt + "GearDown");
        m.Frames(2);
        Assert.Equal("R", Text(Tilt + "Gear"));

        // Shifter: every gear by hand, none by itself.
        using var s = Start(() => Local.Gearbox = GearboxType.eShifter);
        Tap(Tilt + "GearUp");
        s.Frames(2);
        Assert.Equal("2", Text(Tilt + "Gear"));
        HostGame.Command("press " + Tilt + "Accel");
        s.Frames(120);
        // The drivetrain's gear index is still 3 after 120 frames of throttle, so the shifter
        // changed no gear by itself.
        Assert.Equal(3, Dt.gear);
        Tap(Tilt + "GearDown");
        s.Frames(2);
        Assert.Equal("1", Text(Tilt + "Gear"));
    }

    [Fact]
    public void Cruise_EngagesAbove5_HoldsSpeed_BrakingLowersItAndCancelsUnder5_CancelsUnder3()
    {
        using var g = Start();
        const string cruise = Menu + "Cruise";
        HostGame.Command("press " + Tilt + "Accel");
        g.RunUntil(() => Dt.velo > 4f);
        // At just over 4 the tap is ignored and the button stays white.
        Tap(cruise);
        Assert.Equal(Color.white, Colour(cruise));
        g.RunUntil(() => Dt.velo > 6f);
        HostGame.Command("release " + Tilt + "Accel");
        // Above 6 the tap engages cruise, shown in blue.
        Tap(cruise);
        Assert.Equal(Color.blue, Colour(cruise));
        float set = Dt.velo;
        g.Frames(300);
        // The speed set when cruise engaged is held within 0.3 over 300 frames.
        Assert.Equal(set, Dt.velo, 0.3f);
        HostGame.Command("press " + Tilt + "Brake");
        g.RunUntil(() => Colour(cruise) == Color.white);
        // Cruise drops out while the speed is still above 4.
        Assert.True(Dt.velo > 4f);
        HostGame.Command("release " + Tilt + "Brake");

        // A second tap switches it off; with the tank run dry the truck coasts and cruise gives up under 3.
        HostGame.Command("press " + Tilt + "Accel");
        g.RunUntil(() => Dt.velo > 6f);
        HostGame.Command("release " + Tilt + "Accel");
        Tap(cruise);
        // The first tap engages cruise, and the second tap switches it off.
        Tap(cruise);
        Assert.Equal(Color.white, Colour(cruise));
        Tap(cruise);
        Assert.Equal(Color.blue, Colour(cruise));
        // Emptying the tank leaves the truck coasting under cruise until it gives up.
        VIM.AddFuel(-VIM.GetFuelLevel());
        g.RunUntil(() => Colour(cruise) == Color.white, 2000);
        Assert.InRange(Dt.velo, 2.9f, 3f);
    }

    [Fact]
    public void TurnSignals_Blink_SwitchOffAfterACompletedTurn_NotAfterAHalfOne()
    {
        using var g = Start();
        TurnSignals ts = Truck.GetComponent<TurnSignals>();
        GameObject light = Runtime.FindByPath(Tilt + "DirLeft/Light", true);
        Tap(Tilt + "DirLeft");
        Assert.True(ts.Left);
        string seen = "";
        // Records only the changes in the lamp state; for example, frames that read . . L L . are
        // kept as ".L.".
        for (int i = 0; i < 120; i++)
        {
            g.Frames(1);
            char c = light.activeSelf ? 'L' : '.';
            if (seen.Length == 0 || seen[^1] != c) seen += c;
        }
        Assert.StartsWith(".L.L", seen);

        // Steering 0.3 and back leaves it on; 0.5 and back within 0.2 of the start switches it off.
        foreach (string tilt in new[] { "-0.15", "0", "-0.25" })
        {
            HostGame.Command("tilt " + tilt);
            g.Frames(3);
            Assert.True(ts.Left);
        }
        HostGame.Command("tilt -0.05");
        g.Frames(3);
        Assert.False(ts.Left || light.activeSelf);

        // Right clears left; a second tap switches it off.
        Tap(Tilt + "DirLeft");
        Tap(Tilt + "DirRight");
        Assert.True(ts.Right && !ts.Left);
        Tap(Tilt + "DirRight");
        Assert.False(ts.Right);

        // Cancelled by hand after a wide steer: a new signal set there stays on.
        HostGame.Command("tilt 0");
        g.Frames(3);
        // The signal is set at a wide steer and then cancelled twice by hand at that steer; it
        // must stay on through the three frames that follow.
        Tap(Tilt + "DirLeft");
        HostGame.Command("tilt -0.25");
        g.Frames(3);
        Tap(Tilt + "DirLeft");
        Tap(Tilt + "DirLeft");
        g.Frames(3);
        Assert.True(ts.Left);
    }

    [Fact]
    public void CameraModes_FollowTopFirstPersonAndFrozen()
    {
        using var g = Start(() => Local.DayNightType = 1);
        const string button = Menu + "Camera/DriverCamera";
        Transform cam = Game.MainCamera.transform, truck = Truck.transform;
        CameraSmoothFollow follow = cam.GetComponent<CameraSmoothFollow>();
        CameraFreeView free = cam.GetComponent<CameraFreeView>();
        CameraTopFollow top = cam.GetComponent<CameraTopFollow>();
        // Builds a string from the enabled camera scripts, so one assertion checks all three; an
        // empty string means none is enabled.
        string on() => (follow.enabled ? "S" : "") + (free.enabled ? "F" : "") + (top.enabled ? "T" : "");
        // Switches the rain on so that its inside and outside effects can be checked for each
        // camera mode.
        IWClimate.Instance.SwitchRain();
        GameObject outside = Runtime.FindByPath(truck.name + "/Rain/Outside", true), inside = Runtime.FindByPath(truck.name + "/Rain/Inside", true);

        // Follow (3, the default): behind at the anchor's distance and height, on its own.
        Assert.Equal("S", on());
        Assert.Null(cam.parent);
        // Labels count from 1, so anchor index 2 belongs to the follow camera, shown as 3.
        Vector3 anchor = VIM.DrivingCameras[2].localPosition;
        Assert.Equal((-anchor.z, anchor.y, 0.3f), (follow.Distance, follow.Height, follow.TargetHeightRatio));
        // The anchor's z is applied along the truck's forward axis, and the follow distance above
        // is its negation.
        Assert.True((cam.position - (truck.position + truck.forward * anchor.z + Vector3.up * anchor.y)).magnitude < 0.01f);
        Assert.True(outside.activeSelf && !inside.activeSelf);

        // Top (4): from above, with the truck but not turning with it; the lit lamps lose their flares.
        Tap(Menu + "Headlights");
        // The flare is kept here so that its return in first person can be checked by reference.
        Light lamp = VIM.Headlamps[0].GetComponent<Light>();
        Flare flare = lamp.flare;
        Tap(button);
        Assert.Equal("T", on());
        Assert.Same(truck, cam.parent);
        Assert.Null(lamp.flare);
        Vector3 offset = cam.position - truck.position;
        Quaternion rot = cam.rotation;
        HostGame.Command("tilt 0.5");
        HostGame.Command("press " + Tilt + "Accel");
        g.RunUntil(() => Dt.velo > 3f);
        Assert.True(truck.eulerAngles.y > 95f);
        // The truck has turned, yet the camera keeps its offset and its rotation.
        Assert.True((cam.position - truck.position - offset).magnitude < 0.01f && cam.rotation == rot);

        // First person (1): the free view in the cab, the cab and its read-out shown, flares back.
        Tap(button);
        Assert.Equal("F", on());
        Assert.Same(truck, cam.parent);
        Assert.Same(flare, lamp.flare);
        Assert.True((cam.position - VIM.DrivingCameras[0].position).magnitude < 0.01f);
        Assert.True(Shown(truck.name + "/Interior") && !Shown(truck.name + "/Exterior"));
        Assert.True(inside.activeSelf && !outside.activeSelf);
        g.Frames(2);
        // Two frames let the dashboard copy the speed read-out.
        Assert.Equal(Text(Menu + "Speed"), Text(truck.name + "/Interior/Dashboard/Speed"));

        // The cab's other anchor (2) freezes the camera there, riding with the truck.
        Tap(button);
        Assert.Equal("", on());
        Assert.Same(truck, cam.parent);
        // Ten frames show that the frozen camera stays on its anchor while riding with the truck.
        g.Frames(10);
        Assert.True((cam.position - VIM.DrivingCameras[1].position).magnitude < 0.01f);
        Assert.True(Shown(truck.name + "/Interior"));

        // And back to the follow camera, on its own again.
        Tap(button);
        Assert.Equal("S", on());
        Assert.Null(cam.parent);
        Assert.False(Shown(truck.name + "/Interior"));
    }
}
