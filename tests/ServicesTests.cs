using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The fuel station, toll gates and ferries, and help when stranded, and the
/// rules they rest on: stop required, free gates, ticket used once, help reset position. The world's
/// 9_7 has the fuel station, 5_7 a free gate, 4_7 the ferry landing (ferry gate at x 20, its map
/// change zone at x -40..-20).</summary>
public class ServicesTests
{
    const string Menu = "UI/Menu/", Fuel = "UI/BuyFuel/", Toll = "UI/TollDialog/", Help = "UI/HelpDialog/", Msg = "UI/Messages/Message/";

    static Transform Truck => Game.LocalVehicle.transform;
    static VehicleProperties Vehicle => Data.GetVehicle(3);
    static string Note => Text("UI/Notification/Label");
    static IWCell Cell(string key) => IWManager.Instance.Cells[key].cell;
    static IWTollGate Gate(string cell) => Cell(cell).GetComponentInChildren<IWTollGate>();
    static bool Idle => !OverlayManager.Instance.IsPlaying();

    static TestGame Start(string spawn, Action<TestGame> setup = null, bool traffic = false) =>
        CargoTests.Start(3, spawn, t => { Local.Traffic = traffic; setup?.Invoke(t); });

    static void Drive(TestGame g, string cell, float x, float z, Func<bool> done, float speed = 5f) => CargoTests.DriveTo(g, cell, x, z, done, speed);

    static void AssertAt(string cell, float x, float z, float rotY)
    {
        Vector3 at = CargoTests.At(cell, x, z);
        Assert.Equal(new Vector3(at.x, 0.8f, at.z), Truck.position);
        Assert.Equal(rotY, Truck.eulerAngles.y, 1);
    }

    [Fact]
    public void FuelStation_ButtonInside_StopFirst_BuyFromFundsOrByAd()
    {
        using var g = Start("8_7 IWWest", t => { Vehicle.Fuel = 50; t.Profile.Funds = Local.Funds = 400; });
        FuelTank tank = Game.VIM.Drivetrain.fuelTanks[0];
        Drive(g, "9_7", 0, -2, () =>
        {
            if (!Shown(Menu + "FuelStation")) return false;
            Tap(Menu + "FuelStation");
            return true;
        });
        Assert.Equal("You have to Stop!", Note);
        Assert.False(Shown(Fuel + "Buy"));

        // Standing: the screen cycles, the truck's state is saved, the dialog shows tank and price.
        Tap(Menu + "FuelStation");
        Assert.False(Idle);
        g.RunUntil(() => Shown(Fuel + "Buy"));
        Assert.Equal(Truck.position.x, ((float[])Vehicle.State["pos"])[0], 1);
        Assert.Equal(new[] { "Tank 50 / 400", "Buy 350 for $525", "Get 333 for free!" }, new[] { "Amount", "Buy/Label", "Ad/Label" }.Select(n => Text(Fuel + n)));
        Tap(Fuel + "Buy");
        g.RunUntil(() => Note == "Not enough money!");
        Assert.Equal(50f, tank.currentFuel, 0);

        // The ad's worth (500 at 1.5) is free; then the rest is paid.
        Tap(Menu + "FuelStation");
        g.RunUntil(() => Shown(Fuel + "Ad") && Idle);
        Tap(Fuel + "Ad");
        g.RunUntil(() => Note == "Fuel added!");
        Assert.Equal(383f, tank.currentFuel, 0);
        Assert.Equal(400, g.Profile.Funds);
        Tap(Menu + "FuelStation");
        g.RunUntil(() => Shown(Fuel + "Buy") && Idle);
        Assert.Equal("Buy 17 for $26", Text(Fuel + "Buy/Label"));
        Tap(Fuel + "Buy");
        g.RunUntil(() => Text(Menu + "Funds") == "374");
        Assert.Equal(400f, tank.currentFuel, 0);
        Assert.Equal(374, g.Profile.Funds);

        Drive(g, "9_7", 40, -2, () => !Shown(Menu + "FuelStation"));
    }

    [Fact]
    public void FreeGateOpens_FerryTicketPaid_MapChangedToTheDeliveryPort()
    {
        using var g = Start("6_7 IWWest");
        Job job = CargoTests.TakeJob(g, "6_7", 0, "Alfred Farms").Job;
        CargoBase trailer = Game.VIM.Cargo;
        Assert.Equal(new[] { "4_7", "-166_0 IWWest", "-164_0", "SouthAmerica.json" }, job.TargetDestination);
        Assert.Equal(2, job.Progress);
        Drive(g, "5_7", 0, 2, () => !Gate("5_7").GateCollider.enabled, 10f);
        Assert.False(Shown(Menu + "Toll"));

        Drive(g, "4_7", 20, 2, () => Shown(Menu + "Toll"), 10f);
        IWChangeMap zone = Cell("4_7").GetComponentInChildren<IWChangeMap>();
        Assert.False(zone.GetComponent<Collider>().enabled);
        Tap(Menu + "Toll");
        g.RunUntil(() => Shown(Toll + "Pay"));
        Assert.Equal(new[] { "Ferry ticket", "Pay $250", "Free pass!" }, new[] { "Title", "Pay/Label", "Ad/Label" }.Select(n => Text(Toll + n)));
        Tap(Toll + "Pay");
        g.RunUntil(() => !Shown(Menu + "Toll"));
        Assert.Equal(4750, g.Profile.Funds);
        Assert.Equal("4750", Text(Menu + "Funds"));
        Assert.False(Gate("4_7").GateCollider.enabled);
        Assert.True(zone.GetComponent<Collider>().enabled && zone.Particle.activeSelf);
        Assert.True(Vehicle.Ticket);
        Assert.Equal(1, job.Progress);

        // Stopped in the zone: the ticket is used, the delivery map loads with the truck at its
        // port, the clock at noon and the route on to the delivery depot.
        Drive(g, "4_7", -30, 2, () => Truck.position.x < CargoTests.At("4_7", -28, 0).x);
        g.RunUntil(() => IWManager.Instance.MapName == "SouthAmerica.json" && Idle);
        Assert.False(Vehicle.Ticket);
        Assert.Equal("-166_0", IWPlayer.Instance.Cell.GetKey());
        AssertAt("-166_0", -45, -2, 90);
        Assert.Equal(0.5f, IWClimate.Instance.TimeOfDay, 2);
        Assert.Equal(0, job.Progress);
        Assert.Equal("12km", Text(Menu + "RouteDistance"));
        Assert.Same(trailer, Game.VIM.Cargo);
    }

    [Fact]
    public void StrandedWithoutFuel_HelpRefuels_HelpButtonPutsTheTruckOnTheRoad()
    {
        using var g = Start("8_7 IWWest", t => Vehicle.Fuel = 0.05f);
        FuelTank tank = Game.VIM.Drivetrain.fuelTanks[0];
        Assert.False(Shown(Msg + "OK"));
        Drive(g, "8_7", 0, -2, () => tank.currentFuel == 0f);
        g.RunUntil(() => Shown(Msg + "OK"));
        Assert.Equal("You have no fuel, call for help!", Text(Msg + "Text"));
        Assert.Equal("Info", Text(Msg + "OK/Label"));

        // The warning's help only refuels where the truck stands.
        Vector3 at = Truck.position;
        Tap(Msg + "OK");
        g.RunUntil(() => Shown(Help + "Pay"));
        Assert.Equal(new[] { "Pay $500", "Free Help!" }, new[] { "Pay/Label", "Ad/Label" }.Select(n => Text(Help + n)));
        Tap(Help + "Pay");
        g.RunUntil(() => Text(Menu + "Funds") == "4500" && Idle);
        Assert.Equal(4500, g.Profile.Funds);
        Assert.Equal(20f, tank.currentFuel);
        Assert.Equal(at, Truck.position);

        // Help from the quit dialog, by ad: the truck goes to the road entry of its cell (the west
        // one it came in by), the dialog closes and time runs again.
        Tap(Menu + "Exit");
        Assert.Equal(0f, Time.timeScale);
        Tap(Menu + "Help");
        g.RunUntil(() => Shown(Help + "Ad") && Idle);
        Assert.False(Shown("UI/QuitConfirm"));
        Tap(Help + "Ad");
        g.RunUntil(() => tank.currentFuel == 40f && Idle);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(4500, g.Profile.Funds);
        AssertAt("8_7", -45, -2, 90);
    }

    [Fact]
    public void StopRequired_TicketByAd_UsedOnceOnlyWhenStoppedInTheZone()
    {
        using var g = Start("4_7 IWWest");
        IWChangeMap zone = Cell("4_7").GetComponentInChildren<IWChangeMap>();
        Drive(g, "4_7", 40, -2, () =>
        {
            if (!Shown(Menu + "Toll")) return false;
            Tap(Menu + "Toll");
            return true;
        });
        g.RunUntil(() => Note == "You have to Stop!");
        Assert.False(Shown(Toll + "Pay"));
        Tap(Menu + "Toll");
        g.RunUntil(() => Shown(Toll + "Ad") && Idle);
        Tap(Toll + "Ad");
        g.RunUntil(() => !Shown(Menu + "Toll"));
        Assert.Equal(5000, g.Profile.Funds);
        Assert.True(Vehicle.Ticket && zone.GetComponent<Collider>().enabled);

        // Back west: moving in the zone nothing happens; stopped there, the ticket is used.
        int inZone = 0;
        Drive(g, "4_7", -45, -2, () =>
        {
            if (zone._count > 0 && Idle) inZone++;
            return inZone == 60;
        });
        g.RunUntil(() => IWManager.Instance.MapName == "SouthAmerica.json" && Idle);
        Assert.False(Vehicle.Ticket);
        zone = Cell("-166_0").GetComponentInChildren<IWChangeMap>();
        Assert.False(zone.GetComponent<Collider>().enabled || zone.Particle.activeSelf);
        Drive(g, "-166_0", -30, -2, () => Truck.position.x > CargoTests.At("-166_0", -34, 0).x);
        g.Frames(60);
        Assert.Equal("SouthAmerica.json", IWManager.Instance.MapName);
    }

    [Fact]
    public void Gates_TrafficOpensAndClosesThemForItself()
    {
        using var g = Start("5_7 IWEast", null, true);
        IWTollGate gate = Gate("5_7");
        // The nearest car's distance from the gate along the road (car and gate overlap within 5 m).
        Func<float> car = () => Runtime.SceneObjects().Where(o => o.GetComponent<SimpleTraffic>()).Min(o => Mathf.Abs(o.transform.position.x - gate.transform.position.x));
        g.RunUntil(() => !gate.GateCollider.enabled);
        Assert.InRange(car(), 4.5f, 5f);
        g.RunUntil(() => gate.GateCollider.enabled);
        Assert.InRange(car(), 5f, 5.5f);
        Assert.False(Shown(Menu + "Toll"));
        // Disabled with a car inside and enabled again, it still opens for the next car.
        g.RunUntil(() => !gate.GateCollider.enabled);
        gate.gameObject.SetActive(false);
        g.Frames(120);
        gate.gameObject.SetActive(true);
        g.RunUntil(() => !gate.GateCollider.enabled);
    }

    [Fact]
    public void HelpReset_PastNoTruckSpawnWaypoints()
    {
        // The ferry ramp (the landing's west entry) is no place for a truck: help puts it on the
        // road out of the cell.
        using var g = Start("4_7 IWWest", t => Vehicle.Fuel = 100);
        Drive(g, "4_7", 0, 30, () => Truck.position.z > CargoTests.At("4_7", 0, 25).z);
        Tap(Menu + "Help");
        g.RunUntil(() => Shown(Help + "Pay") && Idle);
        Tap(Help + "Pay");
        g.RunUntil(() => Text(Menu + "Funds") == "4500" && Idle);
        AssertAt("4_7", 45, -2, 90);
    }

    [Fact]
    public void HelpAfterTheFerry_StartsFromTheLandingEntry()
    {
        // Into the ferry port by its east entry; the landing is entered by its west one (the ramp).
        using var g = Start("4_7 IWEast");
        Drive(g, "4_7", 20, 2, () => Shown(Menu + "Toll"), 10f);
        Tap(Menu + "Toll");
        g.RunUntil(() => Shown(Toll + "Ad") && Idle);
        Tap(Toll + "Ad");
        g.RunUntil(() => !Shown(Menu + "Toll"));
        Drive(g, "4_7", -30, 2, () => Truck.position.x < CargoTests.At("4_7", -28, 0).x);
        g.RunUntil(() => IWManager.Instance.MapName == "SouthAmerica.json" && Idle);
        Tap(Menu + "Help");
        g.RunUntil(() => Shown(Help + "Pay") && Idle);
        Tap(Help + "Pay");
        g.RunUntil(() => Text(Menu + "Funds") == "4500" && Idle);
        AssertAt("-166_0", 45, -2, 90);
    }
}
