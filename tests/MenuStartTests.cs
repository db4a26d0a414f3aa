/*
 * Starts the game under a test harness and checks first-run settings, the local save, the server
 * profile exchange and the rating prompt. Most tests let a first start register with the test
 * server, change the server profile or the stored prefs, restart, and read the result from notes,
 * UI labels and Local.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>Starting the menu, the server profile and rating, and the rules they rest on.</summary>
public class MenuStartTests
{
    /// <summary>
    /// Paths of the notice text and the welcome funds label.
    /// </summary>
    const string Notice = "UIRoot/Messages/Message/Text", Funds = Welcome + "Funds";

    [Fact]
    public void FirstStartOnSmallDevice_OwnsDefaultTruck_ShowsNotice_FadesInWelcome()
    {
        // A 512 MB device gets low quality, no traffic and quality level 0.
        using var g = new TestGame(memoryMB: 512);
        g.Frames(5);
        Assert.False(Shown(Welcome + "Version"));
        Assert.Equal(Quality.eLow, Local.GameQuality);
        Assert.False(Local.Traffic);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.True(Data.GetVehicle(3).Owned);
        Assert.StartsWith("We use device identifiers", Text(Notice));
        Assert.True(Shown("Starter(Clone)"));
        Assert.Equal("Starter", Text(Garage + "LCD/Name"));
        // The version label is filled one frame after the first five.
        g.Frames(1);
        Assert.Equal("v1.10.1", Text(Welcome + "Version"));
        Assert.Equal("100%", Text(Welcome + "Fuel/Level"));
        g.RunUntil(() => !Shown("UIRoot/BlackOverlay"));
    }

    [Fact]
    public void SaveComesBackOnNextStart_WithoutNotice()
    {
        using var g = new TestGame(memoryMB: 512);
        g.WaitNote("Connected to server!");
        int id = Local.ActiveProfile.ID;
        // Raising memory before the restart shows that the saved low quality is kept, not detected
        // again.
        SystemInfo.systemMemorySize = 4096;
        g.Restart();
        g.WaitNote("Connected to server!");
        // Only the connection note appears, so the first-start notice is not shown again.
        Assert.Equal(new[] { "Connected to server!" }, g.Notes);
        Assert.False(Shown(Notice));
        Assert.Equal(Quality.eLow, Local.GameQuality);
        Assert.False(Local.Traffic);
        Assert.Equal(id, Local.ActiveProfile.ID);
    }

    [Fact]
    public void TamperedSaveIsNotLoaded()
    {
        using var g = new TestGame();
        g.WaitNote("Saved");
        var prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(g.Prefs));
        char[] save = prefs["save"].ToCharArray();
        // Swapping the middle character between 'A' and 'B' always changes it, so the stored save
        // no longer matches.
        save[save.Length / 2] = save[save.Length / 2] == 'A' ? 'B' : 'A';
        prefs["save"] = new string(save);
        File.WriteAllText(g.Prefs, JsonSerializer.Serialize(prefs));
        g.Restart();
        g.Frames(1);
        Assert.Contains("Unable to load saved data!", Debug.Lines);
        Assert.True(Shown(Notice));
        // The rejected save falls back to a fresh, unsaved profile with the notice.
        Assert.False(Local.ActiveProfile.Saved);
    }

    [Fact]
    public void NewProfileIsRegistered_ThenIntroducedWithServerState()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        Assert.Equal(new[] { "Saved", "Connected to server!" }, g.Notes);
        Assert.Equal("$5000", Text(Funds));
        GameServer.Profile p = g.Profile;
        p.Funds = 777;
        p.Jobs = 2;
        p.Items.Add(2);
        p.Vehicles.Add(new[] { 2, 4, 12000 });
        p.Iap.Add("com.jallerel.cts.noads");
        // Each line of the server info becomes a separate note, in order.
        g.Server.Info = "Welcome back\nDouble pay today";
        g.Restart();
        g.WaitNote("Double pay today");
        Assert.Equal(new[] { "Welcome back", "Double pay today" }, g.Notes);
        Assert.Equal("$777", Text(Funds));
        Assert.Equal(2, Local.Jobs);
        Assert.Equal(1.5f, Local.FuelPrice);
        Assert.Equal(500, Local.AdValue);
        Assert.Equal(p.Token, Local.Token);
        Assert.True(Local.IsItem(2));
        Assert.True(Data.GetVehicle(2).Owned);
        Assert.Equal(4, Data.GetVehicle(2).Jobs);
        // The owned no-ads purchase turns ads off.
        Assert.False(Local.IsAds());
    }

    [Fact]
    public void UnknownProfile_IsRegisteredAgain()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        g.Server.Stop();
        // After the restart g.Server is read again, so the new server has no record of the profile
        // and the client registers once more.
        g.Server = null;
        g.Restart();
        g.WaitNote("Connected to server!");
        Assert.Equal(new[] { "Profile does not exist!", "Saved", "Connected to server!" }, g.Notes);
        Assert.Equal(g.Server.Profiles[0].UniqueId, Local.ActiveProfile.UniqueId);
    }

    [Fact]
    public void ProfileTheServerNoLongerAccepts_IsRegisteredAgain()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        int id = Local.ActiveProfile.ID;
        // A mismatched unique id fails authentication and the client registers a new profile with
        // a new ID.
        g.Profile.UniqueId = "uniqueid-of-another-device";
        g.Restart();
        g.WaitNote("Connected to server!");
        Assert.Equal(new[] { "Profile authentication failed, damaged local save!", "Saved", "Connected to server!" }, g.Notes);
        Assert.NotEqual(id, Local.ActiveProfile.ID);
    }

    [Fact]
    public void OtherSaveKey_LoadsTheServerSave()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        // A save key other than the local one makes the client load the server's save, here the
        // Pickup with seven jobs and button input.
        g.Profile.SaveKey = "key-of-another-device";
        g.Profile.Save = "{\"VehicleID\":1,\"InputMode\":1,\"GameData\":{\"Vehicles\":[{\"id\":1,\"owned\":1,\"jobs\":7}]}}";
        g.Restart();
        g.WaitNote("Server save game loaded!");
        Assert.Equal(InputMode.eButtons, Local.InputMode);
        Assert.Equal("key-of-another-device", Local.ActiveProfile.SaveKey);
        Assert.Equal("Pickup", Text(Garage + "LCD/Name"));
        Assert.Equal("7 jobs", Text(Garage + "LCD/Jobs"));
    }

    [Fact]
    public void HttpError_ShowsNothing()
    {
        using var g = new TestGame();
        g.WaitNote("Connected to server!");
        // The server is stopped but kept, so requests fail with HTTP errors: no notes show and the
        // client stays offline.
        g.Server.Stop();
        g.Restart();
        g.Frames(300);
        Assert.Empty(g.Notes);
        Assert.False(Local.Online);
    }

    // A registered profile with five jobs: the next start opens the rate dialog.
    static TestGame RatePrompt()
    {
        var g = new TestGame();
        g.WaitNote("Connected to server!");
        // Five jobs on the server make the next start open the rate dialog.
        g.Profile.Jobs = 5;
        g.Restart();
        g.RunUntil(() => Shown("UIRoot/Rate/OK"));
        Assert.Equal("Rate us and get $500!", Text("UIRoot/Rate/Reward"));
        return g;
    }

    [Fact]
    public void RateOk_PaysAndOpensStorePage()
    {
        using var g = RatePrompt();
        Tap("UIRoot/Rate/OK");
        g.RunUntil(() => Local.Rated);
        // $5000 plus the $500 reward gives $5500.
        Assert.Equal("$5500", Text(Funds));
        Assert.Contains("StaticInterop: open store page", Debug.Lines);
        Assert.True(g.Profile.Rated);
        g.RunUntil(() => !Shown("UIRoot/Rate"));
        g.Restart();
        g.WaitNote("Connected to server!");
        Assert.False(Shown("UIRoot/Rate"));
    }

    [Fact]
    public void RateLater_OnlyMarksRated()
    {
        using var g = RatePrompt();
        Tap("UIRoot/Rate/Later");
        Assert.True(Local.Rated);
        g.Frames(2);
        // Later marks the profile rated locally only: the server is not told and no money is paid,
        // yet the flag survives the restart.
        Assert.False(g.Profile.Rated);
        Assert.Equal("$5000", Text(Funds));
        g.Restart();
        g.Frames(1);
        Assert.True(Local.Rated);
    }
}
