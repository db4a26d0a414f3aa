/*
 * Drives the game from the menu into the IW_World scene and checks what world start, cell
 * streaming, saving and the quit dialog leave behind in the local player, the vehicle record,
 * PlayerPrefs, the server profile and the scene. Most facts call Start, which waits for the server
 * connection, runs a setup lambda against the menu's player and vehicle data, and then loads the
 * world. Drive moves the truck, and the results are read back through TestGame's static accessors
 * and the Loaded string. Each test holds its TestGame in a using block, so its prefs file and
 * server are removed when the test ends.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>Start driving, start the world, streaming, and quit, pause and
/// resume, and the rules they rest on.</summary>
public class WorldTests
{
    /// <summary>
    /// Path prefixes under the world scene's UI, which are joined with a child name as in Menu +
    /// "Exit".
    /// </summary>
    const string Menu = "UI/Menu/", Quit = "UI/QuitConfirm/";

    /// <summary>
    /// The tests write and read the spawn cell, map, fuel and saved state of the vehicle with ID 3
    /// through this accessor.
    /// </summary>
    static VehicleProperties Vehicle => Data.GetVehicle(3);
    /// <summary>
    /// Keys of the cells whose cell object exists, sorted as strings and joined by spaces, so that
    /// load order does not matter. String order puts "10_7" before "8_7", which gives expected
    /// values such as "10_7 8_7 9_7".
    /// </summary>
    static string Loaded => string.Join(" ", World.Cells.Where(c => c.Value.cell != null).Select(c => c.Key).OrderBy(k => k));
    /// <summary>
    /// Formats a cell key and side the way SpawnCell strings are stored, for example "8_7 IWWest".
    /// </summary>
    static string At(IWCell c, IWDirection side) => c.GetKey() + " " + side;

    /// <summary>The menu connected to the server, then the world entered as the loading sheet does
    /// it; setup runs in the menu, before the world starts.</summary>
    static TestGame Start(Action setup = null) => StartWorld(g => setup?.Invoke());

    /// <summary>
    /// Holds the on-screen Accel button until the condition holds, then brakes until velocity is
    /// under 0.01, so the next step starts from a standstill. Every caller sets button input mode
    /// in setup before using this.
    /// </summary>
    static void Drive(TestGame g, Func<bool> until)
    {
        HostGame.Command("press UI/Buttons/Accel");
        g.RunUntil(until);
        HostGame.Command("release UI/Buttons/Accel");
        HostGame.Command("press UI/Buttons/Brake");
        g.RunUntil(() => Game.VIM.Velocity < 0.01f);
        HostGame.Command("release UI/Buttons/Brake");
    }

    [Fact]
    public void StartGame_UploadsChangedSave_FadesMusic_LoadsTheWorld()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        Local.Jobs = 2;
        Local.Funds = 4321;
        // Changed jobs and funds with ServerSaved false make Start upload the save; the server
        // profile's save string is captured so the upload shows as a change.
        Local.ServerSaved = false;
        string save = g.Profile.Save;
        TweenVolume music = GameObject.Find("_GameManager_").GetComponent<TweenVolume>();
        Tap(Welcome + "Start");
        g.RunUntil(() => g.Profile.Save != save);
        Assert.Equal("IW_World", CTSGlobals.NextLevelName);
        // The music tween runs with a negative direction while fading, and its duration is one
        // second.
        g.RunUntil(() => music.enabled && music.direction < 0);
        Assert.Equal(1f, music.duration);
        g.RunUntil(() => Runtime.ActiveScene == "IW_World" && Truck != null);
        // After the upload, the save counts as server-saved again.
        Assert.True(Local.ServerSaved);
    }

    [Fact]
    public void NoVehicleSelected_SaysSo()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        // An ID of -1 means no vehicle is chosen; Start only shows a note, and the scene stays
        // Menu.
        Local.VehicleID = -1;
        Tap(Welcome + "Start");
        g.WaitNote("Please select a vehicle!");
        Assert.Equal("Menu", Runtime.ActiveScene);
    }

    [Fact]
    public void WorldStart_InputFarClipFundsFadeBannerClockSpawnTraffic()
    {
        using var g = Start(() =>
        {
            Local.InputMode = InputMode.eButtons;
            Local.TimeOfDay = 0.9f;
            Local.DayLength = 1200;
            Local.TimeStart = Time.realtimeSinceStartup - 300f;
        });
        Assert.True(Shown("UI/Buttons"));
        Assert.False(Shown("UI/Tilt") || Shown("UI/Sliders"));
        // Default quality gives a far clip of 260, while low quality gives 125, as in the next
        // test.
        Assert.Equal(260f, Game.MainCamera.farClipPlane);
        Assert.Equal(Local.Funds.ToString(), Text(Menu + "Funds"));
        Assert.Equal("World.json", World.MapName);
        // The clock started 300 s ago on a 1200 s day, so it moved 300 / 1200 = 0.25 of a day.
        // Starting from 0.9, that gives 1.15, which wraps to 0.15.
        Assert.Equal(0.15f, IWClimate.Instance.TimeOfDay, 2);
        Assert.Equal(World.SpawnPoint.position, Truck.transform.position);
        // The entry side is taken from the spawn waypoint relative to the player's cell.
        Assert.Equal("8_7 IWWest", At(IWPlayer.Instance.Cell, IWPlayer.Instance.Cell.GetEntrySide(World.SpawnPoint.GetComponent<TrafficWaypoint>())));
        Assert.Same(Truck, IWPlayer.Instance.gameObject);
        Assert.Same(Truck.transform, Game.MainCamera.GetComponent<CameraSmoothFollow>().Target);
        Assert.Contains(Scenes.TrafficScene, Runtime.LoadedScenes);
        // Black at the start, the fade-in after one second, then the banner.
        float t = Time.time;
        Assert.Equal(1f, Runtime.FindByPath("UI/Overlay").GetComponent<UISprite>().alpha);
        g.RunUntil(() => Runtime.FindByPath("UI/Overlay").GetComponent<UISprite>().alpha == 0f);
        Assert.InRange(Time.time - t, 1f, 2f);
        // The banner is read from the ads manager's private field by reflection.
        Assert.True(((GoogleMobileAds.Api.BannerView)typeof(AdsManager).GetField("_banner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Local.Ads)).IsShown);
        // At night the headlights came on; the menu buttons are wired.
        Assert.True(Shown(Truck.name + "/LowBeam") && Shown(Menu + "Beam"));
        // The Headlights button turns off both the low beam and its menu indicator.
        Tap(Menu + "Headlights");
        Assert.False(Shown(Truck.name + "/LowBeam") || Shown(Menu + "Beam"));
    }

    [Fact]
    public void LowQuality_GamepadAndNight_SavedSpawn()
    {
        using var g = Start(() =>
        {
            Local.GameQuality = Quality.eLow;
            Local.DayNightType = 2;
            Local.Traffic = false;
            Input.JoystickNames = new[] { "Pad" };
            Vehicle.SpawnCell = "9_7 IWEast";
        });
        // With low quality, DayNightType 2, traffic off, a joystick present and a saved spawn in
        // 9_7: traffic is not loaded, and the time is pinned at 0, which is night, so the lights
        // are on.
        Assert.Equal(125f, Game.MainCamera.farClipPlane);
        Assert.True(Game.IsGamepad());
        Assert.False(Shown("UI/Tilt"));
        Assert.Equal(0f, IWClimate.Instance.TimeOfDay);
        Assert.True(Shown(Truck.name + "/LowBeam"));
        Assert.DoesNotContain(Scenes.TrafficScene, Runtime.LoadedScenes);
        Assert.Equal("9_7", IWPlayer.Instance.Cell.GetKey());
        // The stored "IWEast" side makes the spawn waypoint the east entry of 9_7.
        Assert.True(IWPlayer.Instance.Cell.IsEastEntry(World.SpawnPoint.GetComponent<TrafficWaypoint>()));
        Assert.Equal(World.SpawnPoint.position, Truck.transform.position);
    }

    [Fact]
    public void DayNightTypeOne_PinsNoon_LightsOff()
    {
        using var g = Start(() => Local.DayNightType = 1);
        // Type 1 pins the time to 0.5, so the headlights stay off.
        Assert.Equal(0.5f, IWClimate.Instance.TimeOfDay);
        Assert.False(Shown(Truck.name + "/LowBeam"));
    }

    [Fact]
    public void DrivingAcrossABorder_StreamsCells_RecordsSpawn_RoutesOnceToADepot()
    {
        using var g = Start(() => Local.InputMode = InputMode.eButtons);
        // Spawning in 8_7 streams in both of its neighbours.
        Assert.Equal("7_7 8_7 9_7", Loaded);
        // A spawn without cargo routes to the nearest depot, 11_7, three cells on.
        Assert.Equal("18km", Text(Menu + "RouteDistance"));
        Assert.True(Shown("World/8_7/EastArrow"));
        Drive(g, () => IWPlayer.Instance.Cell.GetKey() == "9_7");
        // Crossing into 9_7 loads 10_7 and unloads 7_7, whose object is gone even from a search
        // that includes hidden objects.
        Assert.Equal("10_7 8_7 9_7", Loaded);
        Assert.Null(Runtime.FindByPath("World/7_7", true));
        Assert.Equal("9_7 IWWest", Vehicle.SpawnCell);
        Assert.Equal("World.json", Vehicle.WorldMap);
        Assert.Equal("9_7", Text(Menu + "Debug"));
        // The route was 18 km from 8_7, which is three cells from 11_7, so one cell is 6 km and
        // two cells from 9_7 give 12 km.
        Assert.Equal("12km", Text(Menu + "RouteDistance"));
        Assert.True(Shown("World/9_7/ExitRightArrow"));

        // Saving re-centres the world on the truck's cell: cells, truck and camera move alike.
        g.Frames(120);
        Vector3 cell = World.Cells["9_7"].cell.transform.position, truck = Truck.transform.position, cam = Game.MainCamera.transform.position;
        // Pausing the app triggers the save and the re-centre, which shifts cells, truck and
        // camera by -100 on x. The camera only needs to be close, since it is compared with a
        // small tolerance.
        Runtime.SendToAll("OnApplicationPause", true);
        Vector3 shift = new Vector3(-100, 0, 0);
        Assert.Equal(cell + shift, World.Cells["9_7"].cell.transform.position);
        Assert.Equal(truck + shift, Truck.transform.position);
        Assert.True((cam + shift - Game.MainCamera.transform.position).magnitude < 0.01f);
    }

    [Fact]
    public void QuitDialog_PausesAndResumes_YesSavesAndLoadsTheMenu_TheTruckComesBack()
    {
        using var g = Start(() => Local.InputMode = InputMode.eButtons);
        Drive(g, () => Truck.transform.position.x > -30f);
        // Opening the dialog stops time and audio, and the Ditch option is hidden.
        Tap(Menu + "Exit");
        Assert.True(Shown(Quit + "No"));
        Assert.False(Shown(Quit + "Ditch"));
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        Tap(Quit + "No");
        Assert.False(Shown(Quit + "No"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
        // Each Escape press toggles the dialog, and one frame lets the key be handled.
        Input.PressKey(KeyCode.Escape);
        g.Frames(1);
        Assert.True(Shown(Quit + "No"));
        Input.PressKey(KeyCode.Escape);
        g.Frames(1);
        Assert.False(Shown(Quit + "No"));

        Vector3 pos = Truck.transform.position;
        float fuel = Game.VIM.GetFuelLevel();
        int distance = Game.VIM.TravelDistance;
        Tap(Menu + "Exit");
        Tap(Quit + "Yes");
        g.RunUntil(() => Runtime.ActiveScene == "menu");
        // The first element of the saved "pos" list is the x position, which is compared to one
        // decimal place.
        Assert.Equal(pos.x, SSTools.ToFloat(((System.Collections.IList)Vehicle.State["pos"])[0]), 1);
        Assert.Equal("8_7 IWWest", Vehicle.SpawnCell);
        Assert.Equal("World.json", Vehicle.WorldMap);
        Assert.Equal(fuel, Vehicle.Fuel, 2);
        Assert.Equal(distance, Vehicle.Mileage);
        // The next stats record carries the distance just driven, a positive playtime and the fuel
        // used.
        Stats s = Local.ActiveProfile.GetNextStats();
        Assert.Equal(distance, s.Distance);
        Assert.True(SSTools.GetDictInt("playtime", s.Dict) > 0 && s.Fuel > 0);
        // The local save is marked as not yet on the server.
        Assert.False(Local.ServerSaved);

        // Re-entering the world without a Restart puts back the position and fuel that were saved.
        g.WaitNote("Connected to server!");
        g.EnterWorld();
        Assert.Equal(pos.x, Truck.transform.position.x, 1);
        Assert.Equal(fuel, Game.VIM.GetFuelLevel(), 2);
    }

    [Fact]
    public void AppPause_OpensTheDialogAndSaves_QuitAppSavesAndQuits()
    {
        using var g = Start();
        // The "pause true" command opens the dialog, records the spawn and state, writes
        // PlayerPrefs "save", and clears ServerSaved.
        Local.ServerSaved = true;
        string save = PlayerPrefs.GetString("save");
        HostGame.Command("pause true");
        Assert.True(Shown(Quit + "No"));
        Assert.Equal("8_7 IWWest", Vehicle.SpawnCell);
        Assert.NotNull(Vehicle.State["pos"]);
        Assert.False(Local.ServerSaved);
        Assert.NotEqual(save, PlayerPrefs.GetString("save"));
        save = PlayerPrefs.GetString("save");
        // Choosing the driver camera and then QuitApp writes the save again with DriveCam set to
        // 3.
        Tap("UI/Menu/Camera/DriverCamera");
        Tap(Quit + "QuitApp");
        g.RunUntil(() => Runtime.QuitRequested);
        Assert.Equal(3, Local.DriveCam);
        Assert.NotEqual(save, PlayerPrefs.GetString("save"));
    }

    [Theory]
    [InlineData("8_7 IWWest", "8_7", IWDirection.IWWest)]
    [InlineData("9_7 East", "9_7", IWDirection.IWEast)]
    [InlineData("9_7 IWNorth", "9_7", IWDirection.IWNorth)]
    [InlineData("9_7 IWSouth", "9_7", IWDirection.IWSouth)]
    [InlineData("9_7", "9_7", IWDirection.IWNone)]
    [InlineData("9_7 IWUp", "9_7", IWDirection.IWNone)]
    [InlineData("", null, IWDirection.IWNone)]
    public void SpawnStringParsing(string spawn, string cell, IWDirection entry)
    {
        using var g = new TestGame();
        // Loading the world scene directly makes Game a CTSGameManager, whose private ParseSpawn
        // is invoked by reflection.
        g.Restart("IW_World");
        object[] a = { spawn, null, null };
        // The last two arguments are out parameters, so their values come back in the array.
        // "East" parses as IWEast, a missing or unknown side gives IWNone, and an empty string
        // fails with a null cell.
        bool ok = (bool)typeof(CTSGameManager).GetMethod("ParseSpawn", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, a);
        Assert.Equal(spawn != "", ok);
        Assert.Equal(cell, a[1]);
        Assert.Equal(entry, a[2]);
    }

    [Fact]
    public void MapChoice_SpawnWestOfMinus160_ForcesSouthAmerica_EmptySpawnTakesTheProfileSpawn()
    {
        using var g = Start(() =>
        {
            Vehicle.WorldMap = "World.json";
            Vehicle.SpawnCell = "-165_0 IWWest";
        });
        // A spawn at -165, west of -160, loads SouthAmerica.json even though the vehicle names
        // World.json.
        Assert.Equal("SouthAmerica.json", World.MapName);
        Assert.Equal("-165_0", IWPlayer.Instance.Cell.GetKey());
        Assert.Equal("-164_0 -165_0 -166_0", Loaded);

        // With the vehicle's map, spawn and state cleared, the next entry takes the profile's
        // spawn and stores it on the vehicle.
        Local.Spawn = "9_7 IWEast";
        Tap(Menu + "Exit");
        Tap(Quit + "Yes");
        g.RunUntil(() => Runtime.ActiveScene == "menu");
        Vehicle.WorldMap = Vehicle.SpawnCell = null;
        Vehicle.State = null;
        g.EnterWorld();
        Assert.Equal(World.SavePath, "Assets/Maps/" + World.MapName);
        Assert.Equal("9_7 IWEast", Vehicle.SpawnCell);
    }

    [Fact]
    public void CellChange_EnteringFromTheEast_RecordsEastEntry()
    {
        using var g = Start(() =>
        {
            Local.InputMode = InputMode.eButtons;
            Vehicle.SpawnCell = "9_7 IWEast";
        });
        // Driving west out of 9_7 into 8_7 is entering from the east, so the stored side stays
        // IWEast and only the key changes.
        Assert.Equal("9_7 IWEast", Vehicle.SpawnCell);
        Drive(g, () => IWPlayer.Instance.Cell.GetKey() == "8_7");
        Assert.Equal("8_7 IWEast", Vehicle.SpawnCell);
        Assert.Equal("7_7 8_7 9_7", Loaded);
        Assert.Equal("8_7", Text(Menu + "Debug"));
    }

    [Fact]
    public void StateSavedAndRestored_AcrossARestartOfTheGame()
    {
        using var g = Start(() => Local.InputMode = InputMode.eButtons);
        Drive(g, () => IWPlayer.Instance.Cell.GetKey() == "9_7");
        // An effect zone switches to snow, indoors.
        IWEffectManager.Instance.ActivateEffect(2, false);
        Vector3 pos = Truck.transform.position;
        float fuel = Game.VIM.GetFuelLevel();
        Tap(Menu + "Exit");
        Tap(Quit + "Yes");
        g.RunUntil(() => Runtime.ActiveScene == "menu");
        // The world was re-centred on 9_7 before the position was taken.
        Assert.Equal(pos.x - 100f, SSTools.ToFloat(((System.Collections.IList)Vehicle.State["pos"])[0]), 1);
        Assert.Equal("9_7 IWWest", Vehicle.SpawnCell);

        // Restart clears the player singleton and the statics but keeps the prefs file and server,
        // so everything below comes from saved data.
        g.Restart();
        g.WaitNote("Connected to server!");
        g.EnterWorld();
        Assert.Equal("9_7", IWPlayer.Instance.Cell.GetKey());
        Assert.Equal(pos.x - 100f, Truck.transform.position.x, 1);
        Assert.Equal(fuel, Game.VIM.GetFuelLevel(), 1);
        Assert.True(IWClimate.Instance.Snow && !IWClimate.Instance.Outside);
        // Both sides are compared in sorted string order, the same order that Loaded uses.
        Assert.Equal("8_7 9_7 10_7".Split(' ').OrderBy(k => k), Loaded.Split(' '));
    }
}
