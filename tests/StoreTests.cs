/*
 * Tests the menu's fuel dialog, add-funds dialog, shop and store purchases, challenge sheet and
 * stats upload against the test server profile (g.Profile) and the local copy (Local). Menu resets
 * the static purchase lists and ad readiness, starts a connected game and dismisses its first
 * message. It can also run a setup that saves local data and then restart, so that the setup is
 * loaded at start-up. Settle and Open wait until no sheet fades, because the sheet manager only
 * takes a new sheet then. Amounts trace through the shown numbers, for example fuel at $1.5 a unit
 * and challenge rewards interpolated between reward marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;
using static TestGame;

/// <summary>Fuel from the menu, add funds, shop and store purchases, the challenge
/// and stats sync, and the rules they rest on.</summary>
public class StoreTests
{
    /// <summary>
    /// Funds is the Welcome sheet's funds label. The other constants are path prefixes that child
    /// names are appended to.
    /// </summary>
    const string Funds = Welcome + "Funds", Fuel = "UIRoot/BuyFuel/", Add = "UIRoot/AddFunds/", Shop = "UIRoot/Sheets/Shop/Panel/",
        Chal = "UIRoot/Sheets/Challenge/Panel/", Msg = "UIRoot/Messages/Message/";

    // The menu of a registered, connected profile, Welcome sheet shown; the store and ad stand-ins as new.
    static TestGame Menu(Action before = null)
    {
        // These lists and the ad-ready flag are static, so they are reset to keep purchases from
        // earlier tests from being counted here.
        StandInStore.Pending.Clear();
        StandInStore.Confirmed.Clear();
        Advertisement.StandInReady = true;
        var g = new TestGame();
        g.WaitNote("Connected to server!");
        // The message shown after connecting is closed first, so later checks of Msg + "OK" see
        // only messages the test causes.
        Tap(Msg + "OK");
        g.RunUntil(() => !Shown(Msg + "OK"));
        if (before != null)
        {
            before();
            // The setup writes local data, and restarting makes the game read it at start-up, as a
            // return from the world would.
            g.Restart();
            g.WaitNote("Connected to server!");
        }
        Settle(g);
        return g;
    }

    // The tank as the world leaves it, saved.
    static Action TankAt(float fuel) => () =>
    {
        // A tank of 100 out of 400 shows as 25%.
        Data.GetVehicle(3).Fuel = fuel;
        Local.Save(Data);
    };

    [Fact]
    public void FuelFromMenu_PaidFromFunds()
    {
        using var g = Menu(TankAt(100));
        // 100 / 400 is 25%, a level that shows the orange face.
        Assert.Equal("25%", Text(Welcome + "Fuel/Level"));
        Assert.Equal(SSTools.orange, Runtime.FindByPath(Welcome + "Fuel/Face").GetComponent<UISprite>().color);
        Tap(Welcome + "Fuel");
        Assert.Equal("Tank 100 / 400", Text(Fuel + "Amount"));
        // Room is 400 - 100 = 300, and at $1.5 a unit that costs $450, leaving $5000 - 450 =
        // $4550. The ad offer is also capped by the room, at 300.
        Assert.Equal("Buy 300 for $450", Text(Fuel + "Buy/Label"));
        Assert.Equal("Get 300 for free!", Text(Fuel + "Ad/Label"));
        Tap(Fuel + "Buy");
        g.WaitNote("Fuel added!");
        Assert.Equal("100%", Text(Welcome + "Fuel/Level"));
        Assert.Equal(SSTools.darkgreen, Runtime.FindByPath(Welcome + "Fuel/Level").GetComponent<UILabel>().color);
        Assert.Equal("$4550", Text(Funds));
        Assert.Equal(4550, g.Profile.Funds);
        g.RunUntil(() => !Shown("UIRoot/BuyFuel"));
        // With no vehicle selected there is no tank to fill.
        Local.VehicleID = -1;
        Tap(Welcome + "Fuel");
        g.Frames(1);
        Assert.False(Shown("UIRoot/BuyFuel"));
    }

    [Fact]
    public void FuelByAd_AfterTheAd_NotEnoughMoney_Saved()
    {
        using var g = Menu(TankAt(0));
        Assert.Equal("0%", Text(Welcome + "Fuel/Level"));
        Tap(Welcome + "Fuel");
        // With an empty tank the ad gives its full worth of 333, which is $500 at $1.5 a unit, and
        // 333 / 400 shows as 83%.
        Assert.Equal("Get 333 for free!", Text(Fuel + "Ad/Label"));
        Tap(Fuel + "Ad");
        Assert.True(Advertisement.isShowing);
        // The request goes when the ad has finished (its frame), so no reply lands in that frame.
        g.Frames(1);
        Assert.False(Advertisement.isShowing);
        Assert.Equal(0f, Data.GetVehicle(3).Fuel);
        g.WaitNote("Fuel added!");
        Assert.Equal("83%", Text(Welcome + "Fuel/Level"));
        Assert.Equal("$5000", Text(Funds));
        g.RunUntil(() => !Shown("UIRoot/BuyFuel"));
        // The server profile now has $10, so paying for the fuel fails while the tank keeps its
        // 333.
        g.Profile.Funds = 10;
        // With no ad ready, the dialog is opened with the ad button disabled and its label
        // changed.
        Advertisement.StandInReady = false;
        Tap(Welcome + "Fuel");
        Assert.Equal("Free fuel not available!", Text(Fuel + "Ad/Label"));
        Assert.False(Runtime.FindByPath(Fuel + "Ad").GetComponent<UIButton>().isEnabled);
        Tap(Fuel + "Buy");
        g.WaitNote("Not enough money!");
        Assert.Equal(333f, Data.GetVehicle(3).Fuel);
        // Six frames after a restart, the level shows 83% again, which proves the ad fuel was
        // saved.
        g.Restart();
        g.Frames(6);
        Assert.Equal("83%", Text(Welcome + "Fuel/Level"));
    }

    [Fact]
    public void AddFunds_PackDeclined_AdPays()
    {
        using var g = Menu();
        Tap(Welcome + "AddFunds");
        // Pack labels show each price with its funds amount, and the ad offers $500.
        Assert.Equal("Buy $5K funds ($0.99)", Text(Add + "com.jallerel.cts.5k/Label"));
        Assert.Equal("Buy $100K funds ($9.99)", Text(Add + "com.jallerel.cts.100k/Label"));
        Assert.Equal("Get Free $500!", Text(Add + "Ad/Label"));
        // Tapping the 12K pack leaves nothing pending and the funds unchanged: the pack is
        // declined.
        Tap(Add + "com.jallerel.cts.12k");
        g.RunUntil(() => !Shown("UIRoot/AddFunds"));
        Assert.Empty(StandInStore.Pending);
        Assert.Equal("$5000", Text(Funds));
        Assert.Equal(5000, g.Profile.Funds);
        Tap(Welcome + "AddFunds");
        Tap(Add + "Ad");
        // The funds do not change while the ad shows, or in the frame it ends. The $500 arrives
        // with the server's reply: 5000 + 500 = 5500.
        Assert.True(Advertisement.isShowing);
        Assert.Equal(5000, g.Profile.Funds);
        g.Frames(1);
        Assert.False(Advertisement.isShowing);
        Assert.Equal(5000, Local.Funds);
        g.WaitNote("500 added!");
        Assert.Equal("$5500", Text(Funds));
        Assert.Equal(5500, g.Profile.Funds);
    }

    [Fact]
    public void AddFunds_TokenError_NoAdReady()
    {
        using var g = Menu();
        // A token the server does not accept makes the ad reward fail with a restart message, and
        // the funds stay at $5000.
        g.Profile.Token = "issued-elsewhere";
        Tap(Welcome + "AddFunds");
        Tap(Add + "Ad");
        g.WaitNote("Transaction failed! Please restart the game!");
        Assert.Equal("$5000", Text(Funds));
        g.RunUntil(() => !Shown("UIRoot/AddFunds"));
        // Both flags are read when the dialog opens: the prices become "???" and the ad is
        // disabled. The biller flag is set back right after the tap, and the labels keep what they
        // showed.
        CTSGlobals.BillerReady = false;
        Advertisement.StandInReady = false;
        Tap(Welcome + "AddFunds");
        CTSGlobals.BillerReady = true;
        Assert.Equal("Buy $5K funds (???)", Text(Add + "com.jallerel.cts.5k/Label"));
        Assert.Equal("Sorry, free funds not available!", Text(Add + "Ad/Label"));
        Assert.False(Runtime.FindByPath(Add + "Ad").GetComponent<UIButton>().isEnabled);
    }

    // Until no sheet fades: the sheet manager takes a new sheet only then.
    static void Settle(TestGame g) =>
        g.RunUntil(() => !Shown("UIRoot/BlackOverlay") && Runtime.FindByPath("UIRoot/Overlay").GetComponent<TweenAlpha>().onFinished.Count == 0);

    /// <summary>
    /// Taps a button and waits until the next sheet's fade has ended.
    /// </summary>
    static void Open(TestGame g, string button)
    {
        Tap(button);
        Settle(g);
    }

    /// <summary>
    /// Finds a shop entry among the Grid's children by its label text. First throws if no entry has
    /// that title.
    /// </summary>
    static GameObject Product(string title) =>
        Runtime.SceneObjects().First(o => o.transform.parent?.name == "Grid" && o.GetComponentInChildren<UILabel>().text == title);

    [Fact]
    public void Shop_FreeOffer_ThenBack()
    {
        using var g = Menu();
        Open(g, Welcome + "Shop");
        // The first product, No Ads, is selected when the shop opens, so its price is shown.
        Assert.Equal("No Ads", Text(Shop + "Scroll/Grid/Product(Clone)/Title"));
        Assert.Equal("$2.99", Text(Shop + "Price"));
        // Selecting an entry whose free offer is active shows "Free!" and turns its label green.
        Product("Outbreak Pack").SendMessage("OnClick");
        Assert.Equal("Free!", Text(Shop + "Price"));
        Assert.Equal(Color.green, Product("Outbreak Pack").GetComponentInChildren<UILabel>().color);
        Tap(Shop + "Buy");
        g.RunUntil(() => Shown(Msg + "OK"));
        Assert.StartsWith("Thank You!", Text(Msg + "Text"));
        Assert.Equal("Owned", Text(Shop + "Price"));
        // A free item is granted both locally and on the server profile without any store
        // confirmation.
        Assert.True(Local.IsItem(11));
        Assert.Contains(11, g.Profile.Items);
        Assert.Empty(StandInStore.Confirmed);
        Tap(Msg + "OK");
        Tap(Shop + "Back");
        g.RunUntil(() => Shown(Welcome + "Shop"));
    }

    [Fact]
    public void PaidPurchases_GrantedOnce_ShopReturnsToGarage()
    {
        using var g = Menu();
        Open(g, Welcome + "Garage");
        Open(g, Garage + "Shop");
        Assert.Equal("$1.99", Text(Shop + "Price"));
        Assert.Equal(Color.green, Product("$12K funds").GetComponentInChildren<UILabel>().color);
        // Pending means each purchase waits for the server. The store confirms each one once the
        // grant lands, which adds the $12K pack to the $5000 for $17000.
        Assert.Equal(PurchaseProcessingResult.Pending, StandInStore.DeliverPaidPurchase("com.jallerel.cts.12k"));
        Assert.Equal(PurchaseProcessingResult.Pending, StandInStore.DeliverPaidPurchase("com.jallerel.cts.triton"));
        g.RunUntil(() => StandInStore.Confirmed.Count == 2);
        Assert.Empty(StandInStore.Pending);
        Assert.Equal("$17000", Text(Shop + "Funds"));
        // The shop keeps the first product selected while purchases are granted in the background.
        Assert.Equal("$1.99", Text(Shop + "Price"));
        Assert.True(Data.GetVehicle(2).Owned);
        Product("Hauler").SendMessage("OnClick");
        Assert.Equal("Owned", Text(Shop + "Price"));
        Assert.StartsWith("Thank You!", Text(Msg + "Text"));
        Tap(Msg + "OK");
        Tap(Shop + "Back");
        g.RunUntil(() => Shown(Garage + "Shop"));
        // Thirty more frames still give exactly the two confirmations and $17000, so no purchase
        // is granted twice.
        g.Frames(30);
        Assert.Equal(new[] { "com.jallerel.cts.12k", "com.jallerel.cts.triton" }, StandInStore.Confirmed);
        Assert.Equal(17000, g.Profile.Funds);
        // After a restart the funds and the owned vehicle come back from the server.
        g.Restart();
        g.WaitNote("Connected to server!");
        Assert.Equal("$17000", Text(Funds));
        Assert.True(Data.GetVehicle(2).Owned);
    }

    [Fact]
    public void ForgedReceipt_GrantsNothing_EndedFreeOffer_ShowsServerMessage()
    {
        using var g = Menu();
        Product p = IAPManager.Instance.GetProduct("com.jallerel.cts.100k");
        // A receipt holding only a product id is set through reflection, and the event arguments
        // are built through their non-public constructor.
        typeof(Product).GetProperty("receipt").SetValue(p, "{\"ProductID\":\"com.jallerel.cts.100k\"}");
        var args = (PurchaseEventArgs)Activator.CreateInstance(typeof(PurchaseEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { p }, null);
        // Complete is returned, yet no purchase is recorded, so nothing is granted.
        Assert.Equal(PurchaseProcessingResult.Complete, IAPManager.Instance.ProcessPurchase(args));
        Assert.Null(Local.GetPurchase());
        // Clearing the server's free offers makes the next free buy fail with the server's ended
        // message, and nothing is marked owned.
        g.Profile.FreeIap.Clear();
        Open(g, Welcome + "Shop");
        Product("Outbreak Pack").SendMessage("OnClick");
        Tap(Shop + "Buy");
        g.RunUntil(() => Shown(Msg + "OK"));
        Assert.StartsWith("Sorry, this free product promotion has ended.", Text(Msg + "Text"));
        Assert.False(Local.IsFreeIap("com.jallerel.cts.outbreak"));
        Assert.False(Local.IsItem(11));
    }

    /// <summary>
    /// Lists each reward mark's two labels and its vertical position on the slider, joined by
    /// commas.
    /// </summary>
    static string Marks() => string.Join(", ", Runtime.FindByPath(Chal + "Slider").GetComponentsInChildren<WidgetHelper>()
        .Select(h => h.Widgets[0].GetComponent<UILabel>().text + " " + h.Widgets[1].GetComponent<UILabel>().text + " at " + h.transform.localPosition.y));

    [Fact]
    public void Challenge_CountsDown_AsksAgain_StopsOnLeaving()
    {
        using var g = Menu();
        g.Profile.ChallengeValue = 3;
        Open(g, Welcome + "Challenge");
        Assert.Equal("jobs", Text(Chal + "Objective"));
        Assert.Equal("All", Text(Chal + "Vehicles"));
        Assert.Equal("All", Text(Chal + "Cargo"));
        Assert.Equal("3 jobs", Text(Chal + "Slider/Me/Value"));
        Assert.Equal("$833", Text(Chal + "Reward"));
        // The marks sit at 18 per job (180 for 10, 90 for 5), so the $500 mark at 36 is 2 jobs.
        // Three jobs lie a third of the way from 2 to 5: 500 + 1000 / 3 gives $833.
        Assert.Equal("$4000 10 jobs at 180, $1500 5 jobs at 90, $500  at 36", Marks());
        string t = Text(Chal + "Remaining");
        // After 61 frames the remaining-time text has changed, so it counts down while the sheet
        // is open.
        g.Frames(61);
        Assert.NotEqual(t, Text(Chal + "Remaining"));
        // Time runs 20 times faster, so the sheet asks the server again within 200 frames and
        // picks up the new value of 5, worth $1500.
        Time.timeScale = 20f;
        g.Profile.ChallengeValue = 5;
        g.RunUntil(() => Text(Chal + "Slider/Me/Value") == "5 jobs", 200);
        Assert.Equal("$1500", Text(Chal + "Reward"));
        Open(g, Chal + "Back");
        t = Text(Chal + "Remaining");
        // After Back, neither the value nor the remaining time updates, so polling and the
        // countdown stop when the sheet is left.
        g.Profile.ChallengeValue = 7;
        g.Frames(200);
        Assert.Equal("5 jobs", Text(Chal + "Slider/Me/Value"));
        Assert.Equal(t, Text(Chal + "Remaining"));
    }

    [Fact]
    public void ChallengeReward_InterpolatedBetweenThresholds()
    {
        using var g = Menu();
        Open(g, Welcome + "Challenge");
        ChallengeSheet sheet = Runtime.FindByPath("UIRoot/Sheets/Challenge").GetComponent<ChallengeSheet>();
        // Rewards are interpolated between marks. 1 job is halfway from 0 to the 2-job $500,
        // giving $250. 7 jobs is two fifths from 5 ($1500) to 10 ($4000), giving $2500.
        foreach (var (value, reward) in new[] { (0, "$0"), (1, "$250"), (7, "$2500"), (10, "$4000") })
        {
            g.Profile.ChallengeValue = value;
            sheet.LoadChallenge();
            g.Frames(1);
            Assert.Equal(reward, Text(Chal + "Reward"));
        }
        // A server that puts the top reward at 100 %: the player there gets it whole.
        var top = new Dictionary<string, object> { ["objective"] = "jobs", ["pos"] = 1.0, ["value"] = 10L,
            ["rewards"] = new List<object> { new object[] { 100L, 4000L, 0L, 0L, 10L }, new object[] { 50L, 1500L, 0L, 0L, 5L } } };
        // OnChallenge is non-public, so it is called through reflection with a reply that puts the
        // player at a position of 1.0.
        typeof(ChallengeSheet).GetMethod("OnChallenge", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(sheet, new object[] { new APIResponse(new Dictionary<string, object> { ["status"] = "ok", ["challenge"] = top }, null) });
        Assert.Equal("$4000", Text(Chal + "Reward"));
    }

    [Fact]
    public void ChallengeEndsOnTheSheet_RewardLabelsLeaveWithIt()
    {
        using var g = Menu();
        Open(g, Welcome + "Challenge");
        Assert.Contains("Slider/Reward(Clone)/Money: $4000", HostGame.Show());
        // With a challenge length of 0 and time sped up, the challenge ends while the sheet is
        // open. Leaving the sheet then removes the cloned reward labels.
        g.Server.ChallengeLength = 0;
        Time.timeScale = 20f;
        g.WaitNote("No active challenge - check back later!");
        Open(g, Chal + "Back");
        Assert.DoesNotContain("Reward(Clone)", HostGame.Show());
    }

    [Fact]
    public void EndedChallenge_NoneActive_RewardPaidWhenMessageClosed()
    {
        using var g = Menu();
        g.Profile.ChallengeValue = 3;
        // No challenge is active, so the objective shows "-", and the earlier $833 reward is
        // reported in a message.
        g.Server.ChallengeLength = 0;
        Open(g, Welcome + "Challenge");
        g.WaitNote("No active challenge - check back later!");
        Assert.Equal("-", Text(Chal + "Objective"));
        Assert.Equal("Your previous challenge reward(s): $833", Text(Msg + "Text"));
        Assert.Equal("$5000", Text(Chal + "Funds"));
        // The reward is added only when the message's OK is tapped: 5000 + 833 = 5833.
        Tap(Msg + "OK");
        Assert.Equal("$5833", Text(Chal + "Funds"));
        Assert.Equal(5833, Local.Funds);
    }

    // A batch of stats as a drive in the world leaves it, saved.
    static void Drive(int distance)
    {
        // Each call adds one stats batch to the active profile and saves it, so two calls queue
        // two batches.
        Stats s = Local.ActiveProfile.AddStats();
        s.VehicleId = 3;
        s.Distance = distance;
        s.Jobs = 1;
        s.Fuel = 2.5f;
        Local.Save(Data);
    }

    // Back from the world: the Menu scene loads again in the same run.
    static void BackToMenu(TestGame g)
    {
        // The Menu scene is reloaded in the same run, and 30 frames let it start.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        g.Frames(30);
    }

    [Fact]
    public void StatsSentOneByOne_AfterReturnFromWorld()
    {
        using var g = Menu();
        Drive(1200);
        Drive(800);
        BackToMenu(g);
        // Both batches are still queued right after the return. They are then sent one at a time,
        // oldest first, so the 800 batch is left after the first reply.
        Assert.Equal(2, Local.ActiveProfile.Stats.Count);
        g.RunUntil(() => Local.ActiveProfile.Stats.Count == 1);
        Assert.Equal(800, Local.ActiveProfile.GetNextStats().Distance);
        g.RunUntil(() => Local.ActiveProfile.Stats.Count == 0);
        // The server's total distance for vehicle 3 is 1200 + 800 = 2000, and the serial is 2 on
        // both sides.
        Assert.Equal(2000, g.Profile.GetVehicle(3)[2]);
        Assert.Equal(2, g.Profile.StatSerial);
        Assert.Equal(2, Local.ActiveProfile.StatSerial);
        Assert.NotNull(g.Profile.Save);
        Assert.True(Local.ServerSaved);
        g.Restart();
        g.Frames(1);
        Assert.Empty(Local.ActiveProfile.Stats);
    }

    [Fact]
    public void StatsErrorDropsTheBatch_OfflineKeepsThem()
    {
        using var g = Menu();
        Drive(1200);
        Drive(800);
        // With the server's serial set to 9, the first upload fails: that batch is dropped, no
        // distance is added, and the other batch stays queued.
        g.Profile.StatSerial = 9;
        BackToMenu(g);
        g.RunUntil(() => Local.ActiveProfile.Stats.Count == 1);
        g.Frames(120);
        Assert.Single(Local.ActiveProfile.Stats);
        Assert.Equal(0, g.Profile.GetVehicle(3)[2]);
        Assert.True(Local.ServerSaved);
        // Offline and with no token, the Menu return sends nothing, so the queued batch stays.
        g.Server.Stop();
        Local.Token = null;
        BackToMenu(g);
        g.Frames(120);
        Assert.Single(Local.ActiveProfile.Stats);
    }
}
