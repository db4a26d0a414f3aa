using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>GPS and navigation, and the rules it rests on: the route search over exits,
/// the light truck's depot filter, the arrows chosen by entry and exit, reaching a target.</summary>
public class GpsTests
{
    const string Menu = "UI/Menu/", Gps = "UI/GPSDialog/";

    static string Cell => IWPlayer.Instance.Cell.GetKey();
    static Vector3 Truck => IWPlayer.Instance.transform.position;
    static string Distance => Shown(Menu + "RouteDistance") ? Text(Menu + "RouteDistance") : null;
    static string Keys(IWManager.IWRouteData r) => string.Join(" ", r.path.Select(s => s.key));
    static List<IWManager.IWRouteData> Targets =>
        (List<IWManager.IWRouteData>)typeof(IWManager).GetField("_routes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(World);

    /// <summary>The route arrows showing in the world.</summary>
    static string[] Arrows() => Runtime.SceneObjects().Where(o => o.name.EndsWith("Arrow") || o.name.Contains("Turn") || (o.name.Length == 3 && o.name[1] == '2'))
        .Select(o => Runtime.PathOf(o)).ToArray();

    static string[] Offered() => new[] { "Depot0", "Depot1", "Job" }.Where(r => Shown(Gps + r))
        .Select(r => r == "Job" ? r : Text(Gps + r + "/Label") + " " + Runtime.FindByPath(Gps + r + "/Logo").GetComponent<UISprite>().spriteName).ToArray();

    /// <summary>Drives east along the road into cell.</summary>
    static void Drive(TestGame g, string cell) => CargoTests.DriveTo(g, cell, 0, -2, () => Cell == cell, 15f);

    [Fact]
    public void Gps_OffersDepotsAndFuel_ThenTheJob_TheRouteFollowsTheDrive()
    {
        using var g = CargoTests.Start(3, "8_7 IWWest");
        // Without a job: the two nearest depots (Epic Logistics behind, reached by turning in
        // the fuel station's yard) and the fuel station.
        Tap(Menu + "GPS");
        Assert.Equal(new[] { "Easy Materials easy_materials_logo", "Epic Logistics epic_logistics_logo" }, Offered());
        Tap(Gps + "Fuel");
        Assert.False(Shown(Gps + "Fuel"));
        Assert.Equal("6km", Distance);
        Assert.Equal(new[] { "World/8_7/EastArrow" }, Arrows());
        Drive(g, "9_7");
        Assert.Null(Distance);
        Assert.Equal(new[] { "World/9_7/EnterRightArrow" }, Arrows());

        Tap(Menu + "GPS");
        Tap(Gps + "Depot1");
        Assert.Equal("18km", Distance);
        Assert.Equal(new[] { "World/9_7/ExitLeftArrow" }, Arrows());
        CargoTests.DriveTo(g, "9_7", 0, -20, () => Truck.z < CargoTests.At("9_7", 0, -15).z);
        var seen = new List<string>();
        CargoTests.DriveTo(g, "6_7", 0, 2, () =>
        {
            string s = Cell + " " + Distance + " " + string.Join(",", Arrows());
            if (seen.Count == 0 || seen[^1] != s) seen.Add(s);
            return Cell == "6_7";
        }, 15f);
        Assert.Equal(new[] { "9_7 18km World/9_7/ExitLeftArrow", "8_7 12km World/8_7/WestArrow", "7_7 6km World/7_7/WestArrow", "6_7  World/6_7/EnterTurnLeft" }, seen);

        // With a job the GPS offers its destination instead of depots.
        CargoTests.TakeJob(g, "6_7", 1, "Easy Materials");
        Assert.Equal("30km", Distance);
        Assert.Equal(new[] { "World/6_7/ExitTurnRight" }, Arrows());
        Tap(Menu + "GPS");
        Assert.Equal(new[] { "Job" }, Offered());
        Tap(Gps + "Fuel");
        Assert.Equal("18km", Distance);
        Tap(Menu + "GPS");
        Tap(Gps + "Job");
        Assert.Equal("30km", Distance);
    }

    /// <summary>Routes leave a cell by any other exit; they turn back only in a dead end (the ferry
    /// landing) or in a depot's or fuel station's yard, never on a road or at a crossing; nearest
    /// first.</summary>
    [Theory]
    [InlineData("8_7 IWWest", "depots", "8_7 9_7 10_7 11_7|8_7 9_7 8_7 7_7 6_7")]
    [InlineData("5_7 IWEast", "fuel", "5_7 4_7 5_7 6_7 7_7 8_7 9_7")]
    [InlineData("10_7 IWWest", "fuel", "10_7 11_7 10_7 9_7")]
    [InlineData("11_7 IWWest", "6_7", "11_7 10_7 9_7 8_7 7_7 6_7")]
    public void RouteSearch_OverExits_TurnsOnlyInDeadEndsAndYards(string spawn, string to, string paths)
    {
        using var g = CargoTests.Start(3, spawn);
        IWPlayer p = IWPlayer.Instance;
        IWManager.IWRouteData[] r = to == "6_7" ? new[] { World.SetRouteTarget(6, 7, (IWDirection)15, IWDestinationType.IWDestination3, p.Cell) }
            : World.FindDestinationRoute(p.Cell, p.Waypoint, to == "fuel" ? IWDestinationType.IWDestination4 : IWDestinationType.IWDestination3, 2, null);
        Assert.Equal(paths, string.Join("|", r.Select(Keys)));
    }

    [Fact]
    public void LightTruck_IsOfferedOnlyTheDepotsItServes()
    {
        // Epic Logistics, a regular-truck depot, is two cells ahead; the light truck turns in
        // its yard for Easy Materials.
        using var g = CargoTests.Start(1, "8_7 IWEast");
        Assert.Equal("42km", Distance);
        Tap(Menu + "GPS");
        Assert.Equal(new[] { "Easy Materials easy_materials_logo" }, Offered());
        Tap(Gps + "Depot0");
        Assert.Equal(new[] { "World/8_7/WestArrow" }, Arrows());
    }

    [Fact]
    public void Fuel_NoStationOnTheMap_SaysSo()
    {
        using var g = CargoTests.Start(3, "-165_0 IWWest", t => Data.GetVehicle(3).WorldMap = "SouthAmerica.json");
        Tap(Menu + "GPS");
        Assert.Equal(new[] { "Alfred Farms alfred_farms_logo" }, Offered());
        Tap(Gps + "Fuel");
        g.RunUntil(() => Text("UI/Notification/Label") == "Unable to find path to fuel station!");
        Assert.Equal("6km", Distance);
    }

    /// <summary>The spawn routes to the nearest depot and shows the arrow of the spawn cell: a
    /// road's exit, a crossing's entry-to-exit, a fuel station's exit, a depot's entry when the
    /// depot is the target.</summary>
    [Theory]
    [InlineData("8_7 IWEast", "World/8_7/WestArrow", "12km")]
    [InlineData("10_7 IWWest", "World/10_7/W2E", "6km")]
    [InlineData("10_7 IWEast", "World/10_7/E2W", "18km")]
    [InlineData("9_7 IWEast", "World/9_7/ExitRightArrow", "12km")]
    [InlineData("6_7 IWWest", "World/6_7/EnterTurnRight", "0km")]
    [InlineData("6_7 IWEast", "World/6_7/EnterTurnLeft", "0km")]
    public void Arrows_ChosenByEntryAndExit(string spawn, string arrow, string distance)
    {
        using var g = CargoTests.Start(3, spawn);
        Assert.Equal(new[] { arrow }, Arrows());
        Assert.Equal(distance, Distance);
    }

    /// <summary>Reaching a target shows its entry arrow and hides the distance; a route with a
    /// next target goes on to it (its entry arrow shows once its cell is placed), the last one
    /// opens the job's parking and clears the route.</summary>
    [Fact]
    public void TargetReached_NextTarget_TheLastOpensTheParkingAndClearsTheRoute()
    {
        using var g = CargoTests.Start(1, "8_7 IWWest", t => Data.GetVehicle(1).State = new Dictionary<string, object>
        {
            ["cargo"] = new Dictionary<string, object> { ["job"] = new object[] { 7L, 2L, "Fuel", 18000L, 1L, 0L, 1L }, ["dest"] = new[] { "11_7" } },
        });
        Assert.Equal("18km", Distance);
        World.LoadRadius = 2;
        IWManager.IWRouteData job = Targets.Single();
        Tap(Menu + "GPS");
        Tap(Gps + "Fuel");
        Targets.Add(job);

        Drive(g, "9_7");
        Assert.Equal(new[] { "World/9_7/EnterRightArrow", "World/11_7/EnterTurnRight" }, Arrows());
        Assert.Equal("12km", Distance);
        Assert.Equal(2, Targets.Count);
        Drive(g, "11_7");
        Assert.Equal(new[] { "World/11_7/EnterTurnRight" }, Arrows());
        Assert.Null(Distance);
        Assert.Empty(Targets);
        Assert.True(World.Cells["11_7"].cell.GetComponentInChildren<IWCargoCenter>().IsParkingEnabled());
    }

    /// <summary>A route to the ferry port, which has no depot, ends there and hides the distance.</summary>
    [Fact]
    public void RouteToTheFerryPort_EndsThere_HidesTheDistance()
    {
        using var g = CargoTests.Start(3, "6_7 IWWest");
        CargoTests.TakeJob(g, "6_7", 0, "Alfred Farms");
        Assert.Equal("12km", Distance);
        CargoTests.DriveTo(g, "5_7", 0, 2, () => Cell == "5_7", 10f);
        Assert.Equal("6km", Distance);
        CargoTests.DriveTo(g, "4_7", 20, 2, () => Cell == "4_7", 10f);
        Assert.Null(Distance);
    }
}
