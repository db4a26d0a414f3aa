/*
 * Drives the garage menu through its UI paths and checks the shown truck, the item lists and the
 * purchase flow against the server profile. Player starts a game and, when given a setup, edits
 * the server profile and restarts, so the client connects with those values. Open and OpenShop
 * wait for fades to settle before and after each tap, so every sheet switch is taken. Items, Name
 * and CentredItem read the list grid; Part, Body, WheelFL and Fitted read the spawned truck, so a
 * preview can be compared with the Starter data. Purchases are checked through notes, the funds
 * label and the active ids.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The garage, engines, wheels, paints and accessories, and the rules they
/// rest on: list order, lock texts, owned items becoming active, purchases landing elsewhere.</summary>
public class GarageTests
{
    /// <summary>
    /// Path of the spawned garage truck; every Part lookup is built under it.
    /// </summary>
    const string Truck = "Starter(Clone)";
    /// <summary>
    /// Every sheet keeps its controls under the same Panel node, so "Back", "Buy" or "Scroll/Grid"
    /// are appended to this prefix.
    /// </summary>
    static string P(string sheet) => "UIRoot/Sheets/" + sheet + "/Panel/";
    /// <summary>
    /// The Starter's vehicle data, whose active engine, wheel, paint and accessory ids the tests
    /// set and read.
    /// </summary>
    static VehicleProperties Starter => Data.GetVehicle(3);

    /// <summary>A registered player; the setup changes the server profile before the next start.</summary>
    static TestGame Player(Action<GameServer.Profile> setup = null)
    {
        var g = new TestGame();
        g.WaitNote("Connected to server!");
        // Without a setup the first connection is enough and no restart is paid for.
        if (setup == null) return g;
        setup(g.Profile);
        // The profile is edited after the first connection, so only a restart makes the client
        // pick the changes up from the server.
        g.Restart();
        g.WaitNote("Connected to server!");
        return g;
    }

    // No fade runs, so the menu takes the next switch.
    static bool Idle() => new[] { "UIRoot/Overlay", "UIRoot/BlackOverlay" }
        .All(o => Runtime.FindByPath(o, true).GetComponent<TweenAlpha>().onFinished.Count == 0);

    /// <summary>Taps the button and waits until the sheet has faded in.</summary>
    static void Open(TestGame g, string button, string sheet)
    {
        // Waiting before the tap as well as after it keeps a fade left over from the previous
        // switch from swallowing the tap.
        g.RunUntil(Idle);
        Tap(button);
        // Idle alone is not enough, since the fade may not have started yet; the sheet's Back
        // button showing marks the switch as done.
        g.RunUntil(() => Idle() && Shown(P(sheet) + "Back"));
    }

    static void OpenShop(TestGame g, string sheet)
    {
        Open(g, Welcome + "Garage", "Garage");
        Open(g, Garage + sheet, sheet);
    }

    /// <summary>
    /// Children of the grid in list order, which is the order the ordering test checks.
    /// </summary>
    static GameObject[] Items(string sheet) => Runtime.FindByPath(P(sheet) + "Scroll/Grid").GetComponent<UIGrid>()
        .GetChildList().Select(t => t.gameObject).ToArray();
    static string Name(GameObject item) => item.GetComponentInChildren<UILabel>().text;
    static string[] Names(string sheet) => Items(sheet).Select(Name).ToArray();
    /// <summary>
    /// The item the scroll view has centred, which is the one the sheet treats as selected.
    /// </summary>
    static GameObject CentredItem(string sheet) => Runtime.FindByPath(P(sheet) + "Scroll/Grid").GetComponent<UICenterOnChild>().centeredObject;

    /// <summary>The player taps an item of the list, as NGUI sends it: press, release, click.</summary>
    static void TapItem(string sheet, string name)
    {
        // Single throws if the name is missing or repeated, so each call also checks that the name
        // is unique.
        GameObject item = Items(sheet).Single(i => Name(i) == name);
        item.SendMessage("OnPress", true);
        item.SendMessage("OnPress", false);
        item.SendMessage("OnClick");
        // The tapped item's label turns yellow, which shows the tap was taken as a selection.
        Assert.Equal(Color.yellow, item.GetComponentInChildren<UILabel>().color);
    }

    static bool BuyEnabled(string sheet) => Runtime.FindByPath(P(sheet) + "Buy").GetComponent<UIButton>().isEnabled;
    static GameObject Part(string path) => Runtime.FindByPath(Truck + "/" + path, true);
    static Material Body => Part("Body").GetComponent<Renderer>().sharedMaterials[0];
    static MeshFilter WheelFL => Part("WheelFL").GetComponent<MeshFilter>();
    /// <summary>
    /// An accessory counts as fitted when its child under Accessories is active.
    /// </summary>
    static bool Fitted(string accessory) => Part("Accessories/" + accessory).activeSelf;

    [Fact]
    public void Garage_ShowsTheSavedSetup_AndOpensItsSheets()
    {
        using var g = Player(p =>
        {
            // Items 2, 5, 7 and 9 are the 180hp engine, Alloy wheels, Red paint and Chrome Pipe,
            // as the other tests show; they are added both on the server and locally so the saved
            // setup is owned.
            foreach (int i in new[] { 2, 5, 7, 9 }) { p.Items.Add(i); Local.AddItem(i); }
            // Index 1 shows as the job count ("1 job") and index 2 as mileage, 2500 appearing as
            // "2 km".
            p.GetVehicle(3)[1] = 1;
            p.GetVehicle(3)[2] = 2500;
            Starter.ActiveEngine = 2;
            Starter.ActiveWheel = 5;
            Starter.ActivePaint = 7;
            Starter.SetAccessory(AccessoryType.Exhaust, 9);
            Local.Save(Data);
        });
        Open(g, Welcome + "Garage", "Garage");
        GameObject truck = GameObject.Find(Truck);
        // In the garage the truck cannot be driven.
        Assert.False(truck.GetComponent<VehicleInputManager>().enabled);
        Assert.False(Part("Exterior").activeSelf);
        Assert.Equal(Starter.GetEngine(2).Gears, truck.GetComponent<Drivetrain>().gearRatios);
        Assert.Equal(Starter.GetPaint(7).Mat, Body);
        Assert.Equal(Starter.GetWheel(5).FrontMesh, WheelFL.mesh);
        Assert.Equal(Starter.GetWheel(5).RearMesh, Part("WheelRR").GetComponent<MeshFilter>().mesh);
        Assert.Equal(Starter.GetWheel(5).SecondMaterial, Part("WheelFL").GetComponent<Renderer>().sharedMaterials[1]);
        Assert.True(Fitted("Starter Chrome Pipe"));
        // Roof Lamps stay fitted beside the Chrome Pipe, so a second accessory type is not cleared
        // by setting the exhaust.
        Assert.True(Fitted("Starter Roof Lamps"));
        Assert.False(Fitted("Starter Pipe") || Fitted("Starter Light Bar"));
        Assert.Equal(new[] { "Starter", "185HP", "720Nm", "9 gears", "1 job", "2 km" },
            new[] { "Name", "Power", "Torque", "Gears", "Jobs", "Mileage" }.Select(l => Text(Garage + "LCD/" + l)));
        foreach (string sheet in new[] { "Vehicles", "Powertrain", "Wheels", "Paints", "Accessories" })
        {
            Open(g, Garage + sheet, sheet);
            Open(g, P(sheet) + "Back", "Garage");
        }
    }

    [Fact]
    public void Engines_CentredOnTheActiveOne_BuyAppliesServerFunds()
    {
        // Five jobs on the Starter unlock the 180hp engine, which the lock test shows needing "5
        // jobs".
        using var g = Player(p => p.GetVehicle(3)[1] = 5);
        OpenShop(g, "Powertrain");
        string s = P("Powertrain");
        Assert.Equal(new[] { "Starter 260hp", "Starter 120hp", "Starter 180hp" }, Names("Powertrain"));
        // The list is not in id order, yet the centred item is the active engine 0.
        Assert.Equal("Starter 120hp", Name(CentredItem("Powertrain")));
        Assert.Equal("Owned", Text(s + "Buy/Label"));
        Assert.Equal(0, Starter.ActiveEngine);
        Assert.Equal(new[] { "Starter 120hp", "122HP", "480Nm", "Shift time 0.6s", "30 L/100km", "Tank 400L" },
            new[] { "Name", "Power", "Torque", "ShiftTime", "Consumption", "Tank" }.Select(l => Text(s + "LCD/" + l)));
        TapItem("Powertrain", "Starter 180hp");
        Assert.Equal(new[] { "Buy", "$2000", "185HP" }, new[] { "Buy/Label", "Price", "LCD/Power" }.Select(l => Text(s + l)));
        Assert.False(Shown(s + "Locked"));
        Tap(s + "Buy");
        g.WaitNote("You bought 'Starter 180hp'");
        // The default $5000 less the $2000 price leaves $3000, on screen and in the server
        // profile.
        Assert.Equal("$3000", Text(s + "Funds"));
        Assert.Equal(3000, g.Profile.Funds);
        Assert.Equal("Owned", Text(s + "Buy/Label"));
        // A bought item that is still centred becomes active at once.
        Assert.Equal(2, Starter.ActiveEngine);
        Open(g, s + "Back", "Garage");
        Assert.Equal("185HP", Text(Garage + "LCD/Power"));
    }

    [Fact]
    public void ServerWithTooFewFunds_SaysNotEnoughFunds()
    {
        using var g = Player(p => p.GetVehicle(3)[1] = 5);
        // Only the server profile is changed, with no restart, so the client still shows $5000 and
        // enables Buy; the server's $100 then refuses the $2000 engine.
        g.Profile.Funds = 100;
        OpenShop(g, "Powertrain");
        TapItem("Powertrain", "Starter 180hp");
        Tap(P("Powertrain") + "Buy");
        g.WaitNote("Not enough funds!");
        // A refused purchase leaves the item unowned and the active engine unchanged.
        Assert.False(Local.IsItem(2));
        Assert.Equal(0, Starter.ActiveEngine);
        Assert.Equal("$5000", Text(P("Powertrain") + "Funds"));
    }

    [Fact]
    public void Wheels_PreviewOnTheGarageTruck_Buy()
    {
        using var g = Player(p => p.Funds = 9000);
        OpenShop(g, "Wheels");
        CameraPathAnimator path = GameObject.Find("ToWheels").GetComponent<CameraPathAnimator>();
        // The camera path is run to its end while the wheels sheet is open and back to 0 on
        // leaving.
        Assert.Equal(1f, path.animationTime, 3);
        Assert.Equal("Starter Steel", Name(CentredItem("Wheels")));
        TapItem("Wheels", "Starter Alloy");
        WheelProperties alloy = Starter.GetWheel(5);
        // Tapping previews the wheel on the truck before it is bought.
        Assert.Equal(alloy.FrontMesh, WheelFL.mesh);
        Assert.Equal(alloy.SecondMaterial, Part("WheelRL").GetComponent<Renderer>().sharedMaterials[1]);
        Assert.Equal("$8000", Text(P("Wheels") + "Price"));
        Tap(P("Wheels") + "Buy");
        g.WaitNote("You bought 'Starter Alloy'");
        // $9000 less the $8000 Alloy price leaves $1000.
        Assert.Equal("$1000", Text(P("Wheels") + "Funds"));
        Assert.Equal(5, Starter.ActiveWheel);
        Open(g, P("Wheels") + "Back", "Garage");
        Assert.Equal(0f, path.animationTime, 3);
        Assert.Equal(alloy.FrontMesh, WheelFL.mesh);
    }

    [Fact]
    public void Paints_PreviewOnTheGarageTruck_Buy()
    {
        using var g = Player(p => p.GetVehicle(3)[1] = 2);
        OpenShop(g, "Paints");
        Assert.Equal(new[] { "Starter White", "Starter Red" }, Names("Paints"));
        Assert.Equal("Starter White", Name(CentredItem("Paints")));
        TapItem("Paints", "Starter Red");
        PaintProperties red = Starter.GetPaint(7);
        Assert.Equal(red.Mat, Body);
        Assert.Equal("$800", Text(P("Paints") + "Price"));
        Tap(P("Paints") + "Buy");
        g.WaitNote("You bought 'Starter Red'");
        // $5000 less $800 for Red leaves $4200.
        Assert.Equal("$4200", Text(P("Paints") + "Funds"));
        Assert.Equal(7, Starter.ActivePaint);
        Open(g, P("Paints") + "Back", "Garage");
        Assert.Equal(red.Mat, Body);
    }

    [Fact]
    public void Accessories_OfOneType_ShownAsCentred_OnlyTheFittedOneLeft()
    {
        using var g = Player();
        OpenShop(g, "Accessories");
        Assert.Equal(new[] { "Starter Pipe", "Starter Chrome Pipe" }, Names("Accessories"));
        Assert.Equal("Starter Pipe", Name(CentredItem("Accessories")));
        Assert.Equal("Owned", Text(P("Accessories") + "Buy/Label"));
        Assert.Equal(0, Starter.GetAccessory(AccessoryType.Exhaust));
        Assert.True(Fitted("Starter Pipe"));
        TapItem("Accessories", "Starter Chrome Pipe");
        Assert.True(Fitted("Starter Chrome Pipe"));
        // Previewing one accessory hides the other of the same type.
        Assert.False(Fitted("Starter Pipe"));
        Open(g, P("Accessories") + "Back", "Garage");
        // Leaving without buying restores the fitted accessory, here exhaust 0, the Starter Pipe.
        Assert.True(Fitted("Starter Pipe"));
        Assert.False(Fitted("Starter Chrome Pipe"));
        Open(g, Garage + "Accessories", "Accessories");
        TapItem("Accessories", "Starter Chrome Pipe");
        Assert.Equal("$1500", Text(P("Accessories") + "Price"));
        Tap(P("Accessories") + "Buy");
        g.WaitNote("You bought 'Starter Chrome Pipe'");
        // $5000 less $1500 leaves $3500.
        Assert.Equal("$3500", Text(P("Accessories") + "Funds"));
        Assert.Equal(9, Starter.GetAccessory(AccessoryType.Exhaust));
        Open(g, P("Accessories") + "Back", "Garage");
        Assert.True(Fitted("Starter Chrome Pipe"));
        Assert.False(Fitted("Starter Pipe"));
    }

    [Fact]
    public void Lists_AreOrderedByUnlockValue_ThenPrice_ThenName()
    {
        using var g = Player();
        // Lowering this unlock value and clearing the paint's unlock value and price reorders both
        // lists: lower unlock value first, then lower price.
        Starter.GetEngine(3).UnlockValue = 1;
        Starter.GetPaint(7).UnlockValue = Starter.GetPaint(7).Price = 0;
        OpenShop(g, "Powertrain");
        Assert.Equal(new[] { "Starter 120hp", "Starter 260hp", "Starter 180hp" }, Names("Powertrain"));
        Open(g, P("Powertrain") + "Back", "Garage");
        Open(g, Garage + "Paints", "Paints");
        Assert.Equal(new[] { "Starter Red", "Starter White" }, Names("Paints"));
    }

    [Fact]
    public void LockText_NamesTheFirstUnmetNeed_AndPreviewsAreUndoneOnLeaving()
    {
        using var g = Player();
        OpenShop(g, "Powertrain");
        string s = P("Powertrain");
        TapItem("Powertrain", "Starter 180hp");
        // The lock text lists what is still lacking, and Buy stays disabled.
        Assert.Equal("5 jobs, $2000", Text(s + "Locked/Text"));
        Assert.False(BuyEnabled("Powertrain") || Shown(s + "BuyIAP"));
        TapItem("Powertrain", "Starter 260hp");
        // This engine is shown as an in-app purchase: the lock names it, BuyIAP shows and no price
        // is given.
        Assert.Equal("Starter 260hp engine", Text(s + "Locked/Text"));
        Assert.True(Shown(s + "BuyIAP") && Shown(s + "Locked"));
        Assert.Equal("", Text(s + "Price"));
        // Previewing a locked item never makes it active.
        Assert.Equal(0, Starter.ActiveEngine);
        Open(g, s + "Back", "Garage");
        Assert.Equal("122HP", Text(Garage + "LCD/Power"));
        Open(g, Garage + "Wheels", "Wheels");
        TapItem("Wheels", "Starter Alloy");
        // The $8000 Alloy wheels against the default $5000 funds leave $3000 short.
        Assert.Equal("$3000 needed", Text(P("Wheels") + "Locked/Text"));
        Assert.False(BuyEnabled("Wheels"));
        Open(g, P("Wheels") + "Back", "Garage");
        // Leaving the sheet puts wheel 0 back on the truck.
        Assert.Equal(Starter.GetWheel(0).FrontMesh, WheelFL.mesh);
    }

    [Fact]
    public void CentringAnOwnedItem_MakesItActive_AndLeavingSaves()
    {
        // The 180hp engine is owned through the server profile alone.
        using var g = Player(p => p.Items.Add(2));
        OpenShop(g, "Powertrain");
        TapItem("Powertrain", "Starter 180hp");
        Assert.Equal("Owned", Text(P("Powertrain") + "Buy/Label"));
        Assert.Equal(2, Starter.ActiveEngine);
        Open(g, P("Powertrain") + "Back", "Garage");
        // After the restart the garage still shows 185HP, so leaving the sheet saved the new
        // active engine.
        g.Restart();
        g.WaitNote("Connected to server!");
        Assert.Equal("185HP", Text(Garage + "LCD/Power"));
    }

    [Fact]
    public void PurchaseLandingAfterTheItemWasLeft_OwnsItWithoutFittingIt()
    {
        using var g = Player();
        OpenShop(g, "Accessories");
        TapItem("Accessories", "Starter Chrome Pipe");
        Tap(P("Accessories") + "Buy");
        // The selection moves on before the purchase reply comes in.
        TapItem("Accessories", "Starter Pipe");
        g.WaitNote("You bought 'Starter Chrome Pipe'");
        Assert.True(Local.IsItem(9));
        // The bought accessory is owned but not fitted, because it is no longer centred.
        Assert.Equal(0, Starter.GetAccessory(AccessoryType.Exhaust));
        Assert.Equal("Owned", Text(P("Accessories") + "Buy/Label"));
        Assert.True(Fitted("Starter Pipe"));
        Assert.False(Fitted("Starter Chrome Pipe"));
    }
}
