using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Starts the host's Menu scene as the player starts the game: a PlayerPrefs file of its own
/// and an in-process server stand-in. Restart is a new run of the game with the same file and server.</summary>
public sealed class TestGame : IDisposable
{
    public const string Welcome = "UIRoot/Sheets/Welcome/Panel/", Garage = "UIRoot/Sheets/Garage/Panel/";
    public readonly string Prefs = Path.Combine(Path.GetTempPath(), "cts-test-" + Guid.NewGuid().ToString("N") + ".json");
    public GameServer.Server Server;
    /// <summary>Every note the notification label showed, in order.</summary>
    public readonly List<string> Notes = new List<string>();

    public TestGame(int memoryMB = 4096)
    {
        SystemInfo.systemMemorySize = memoryMB;
        Restart();
    }

    /// <summary>A new run: the engine is reset (HostGame.Start) and the game's statics are those of a new process.</summary>
    public void Restart(string scene = "Menu")
    {
        typeof(LocalPlayer).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        WelcomeSheet.gbFirstTime = true;
        Notes.Clear();
        Server = HostGame.Start(scene, Prefs, Server?.ApiUrl) ?? Server;
    }

    public static LocalPlayer Local => LocalPlayer.Instance();
    public static CTSGameManager Game => GameManager.Instance() as CTSGameManager;
    public static GameObject Truck => Game ? Game.LocalVehicle : null;
    public static IWManager World => IWManager.Instance;
    public static GameDataProperties Data => GameObject.Find("_GameData_").GetComponent<GameDataProperties>();
    public GameServer.Profile Profile => Server.FindProfile(Local.ActiveProfile.ID);

    /// <summary>The text of a label, shown or not; null when there is no such object.</summary>
    public static string Text(string path) => Runtime.FindByPath(path, true)?.GetComponent<UILabel>().text;
    public static bool Shown(string path) => Runtime.FindByPath(path) != null;
    public static void Tap(string path) => HostGame.Tap(path);

    /// <summary>Runs frames until the condition holds; fails if it never does or a script threw.</summary>
    public void RunUntil(Func<bool> done, int maxFrames = 1500)
    {
        Assert.True(Runtime.RunUntil(() => { Note(); return done(); }, maxFrames));
        Assert.Empty(Runtime.Errors);
    }

    public void Frames(int n) => RunUntil(() => n-- == 0);

    /// <summary>The menu connected to the server, then the world entered as the loading sheet does
    /// it; setup runs in the menu, before the world starts.</summary>
    public static TestGame StartWorld(Action<TestGame> setup = null)
    {
        var g = new TestGame();
        g.WaitNote("Connected to server!");
        setup?.Invoke(g);
        g.EnterWorld();
        return g;
    }

    public void EnterWorld()
    {
        CTSGlobals.NextLevelName = "IW_World";
        Runtime.LoadScene("Levelloader");
        RunUntil(() => Truck != null && IWPlayer.Instance != null);
        Frames(2);
    }
    public void WaitNote(string text) => RunUntil(() => Notes.Contains(text));

    void Note()
    {
        string t = Text("UIRoot/Notification/Label");
        if (!string.IsNullOrEmpty(t) && (Notes.Count == 0 || Notes[^1] != t)) Notes.Add(t);
    }

    public void Dispose()
    {
        Server.Stop();
        File.Delete(Prefs);
        SystemInfo.systemMemorySize = 4096;
    }
}
