using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>Day, night and weather, traffic and automatic low quality, and the
/// rules they rest on.</summary>
public class ClimateTrafficTests
{
    const string Sky = "Main Camera/Sky Camera", StreetLamp = "World/7_7/StreetLight(Clone)/Lamp";

    static IWClimate Climate => IWClimate.Instance;
    static GameObject[] Cars => Runtime.SceneObjects().Where(o => o.GetComponent<SimpleTraffic>() != null).ToArray();
    static bool TruckRain => Shown(Truck.name + "/Rain/Outside");
    static float X => Truck.transform.position.x - World.Cells["7_7"].cell.transform.position.x;

    /// <summary>The world entered from the menu as the loading sheet does it; setup runs in the menu.</summary>
    static TestGame Start(Action setup) => StartWorld(g =>
    {
        Local.InputMode = InputMode.eButtons;
        Local.Traffic = false;
        setup();
    });

    static void Pedal(string name, bool down) => HostGame.Command((down ? "press" : "release") + " UI/Buttons/" + name);

    static void Stop(TestGame g)
    {
        Pedal("Accel", false);
        Pedal("Brake", true);
        g.RunUntil(() => Game.VIM.Velocity < 0.01f);
        Pedal("Brake", false);
    }

    [Fact]
    public void BetaRainFadesIn_SnowZone_Tunnel_TreeLightsCycle()
    {
        CTSGlobals.Beta = true;
        try
        {
            using var g = Start(() =>
            {
                Local.RainMode = 1;
                Local.TimeOfDay = 0.5f;
                Local.TimeStart = Time.realtimeSinceStartup;
                TestGame.Data.GetVehicle(3).SpawnCell = "7_7 IWWest";
            });
            // Noon: the street light of 7_7 is dark.
            Assert.False(Runtime.FindByPath(StreetLamp).GetComponent<Light>().enabled);
            Renderer tree = Runtime.FindByPath("World/7_7/XmasTree(Clone)").GetComponent<Renderer>();
            IWXmasTree xmas = tree.GetComponent<IWXmasTree>();
            Material lights = tree.sharedMaterials[1];
            g.Frames(61);
            Assert.Same(xmas.Mats[(Array.IndexOf(xmas.Mats, lights) + 1) % 3], tree.sharedMaterials[1]);

            // The beta button starts the rain: on the truck at once, the weather fades in over 5 s.
            Tap("UI/Menu/Dev");
            Assert.True(TruckRain);
            Assert.False(Shown("Climate/Rain"));
            float t = Time.time;
            g.RunUntil(() => Shown("Climate/Rain"));
            Assert.InRange(Time.time - t, 5f, 6.1f);
            // Half way from noon's fog (300 m) to the rain's (120 m).
            Assert.InRange(RenderSettings.fogEndDistance, 205f, 212f);

            // A snow zone: no rain on the truck, snow materials, the snow effect after the fade.
            Pedal("Accel", true);
            g.RunUntil(() => Scenes.Verge.color == Color.white);
            Assert.InRange(X, -36f, -28f);
            Assert.False(TruckRain);
            Stop(g);
            g.RunUntil(() => Shown("Climate/Snow"));
            Assert.False(Shown("Climate/Rain"));
            // Into the tunnel: no effect, no snow, the truck's rain paused; out of it: rain again.
            Pedal("Accel", true);
            g.RunUntil(() => !Shown("Climate/Snow"));
            Assert.Equal(Color.green, Scenes.Verge.color);
            Assert.False(Shown("Climate/Rain") || TruckRain);
            Assert.InRange(X, -6f, 2f);
            g.RunUntil(() => Shown("Climate/Rain"));
            Assert.InRange(X, 24f, 32f);
            Assert.True(TruckRain);
            Stop(g);
        }
        finally
        {
            CTSGlobals.Beta = false;
        }
    }

    [Fact]
    public void TrafficSpawnsAheadUpToItsLimit_FollowsTheRoad_PassedCarsGo_AShiftClearsIt()
    {
        using var g = Start(() => Local.Traffic = true);
        Assert.Contains(Scenes.TrafficScene, Runtime.LoadedScenes);
        TrafficWaypoint west = World.Cells["7_7"].cell.TrafficWestExits[0];
        int most = 0, gone = 0;
        float past = 0f;
        Vector3 truck = Truck.transform.position;
        GameObject[] before = new GameObject[0];
        // Cars come at the waypoints 90 m ahead, one per 2 s tick (the lanes' points are 4 m apart),
        // up to 4, and go once 120 m past the truck; one driving west into 7_7 heads for its exit.
        g.RunUntil(() =>
        {
            GameObject[] cars = Cars;
            foreach (GameObject c in cars.Where(c => !before.Contains(c)))
                Assert.InRange(c.transform.position.x - truck.x, 85f, 91f);
            gone += before.Count(c => !c.activeSelf);
            before = cars;
            most = Math.Max(most, cars.Length);
            foreach (GameObject c in cars) past = Math.Max(past, Vector3.Dot(c.transform.position - truck, c.transform.forward));
            return most == 4 && gone > 0 && west.GetSimpleVehicleCount() > 0;
        }, 3000);
        Assert.Equal(4, most);
        Assert.InRange(past, 100f, 126f);
        // Each keeps to its lane: eastbound in the truck's, westbound 4 m north.
        Assert.All(Cars, c => Assert.Equal(truck.z + 2f - 2f * c.transform.forward.x, c.transform.position.z, 1));

        // On into 9_7; the app paused: the world is re-centred on the truck's cell, the traffic cleared.
        Pedal("Accel", true);
        g.RunUntil(() => IWPlayer.Instance.Cell.GetKey() == "9_7");
        Stop(g);
        g.RunUntil(() => Cars.Length > 0);
        HostGame.Command("pause true");
        Assert.Empty(Cars);
    }

    [Fact]
    public void LowFrameRate_LowersQuality_TrafficSuspendedClearedUnloaded()
    {
        CTSGlobals.ShowFPS = true;
        try
        {
            using var g = Start(() =>
            {
                Local.GameQuality = Quality.eHigh;
                Local.Traffic = true;
            });
            g.RunUntil(() => Cars.Length > 0);
            Assert.Equal("60 FPS", Text("UI/FPS"));
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            HostGame.Command("frametime 0.0666667");
            float t = Time.time;
            g.RunUntil(() => !Runtime.LoadedScenes.Contains(Scenes.TrafficScene));
            Assert.InRange(Time.time - t, 3.5f, 4.2f);
            Assert.Equal("15 FPS", Text("UI/FPS"));
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(Quality.eLow, Local.GameQuality);
            Assert.Equal(1, World.AssetQuality);
            Assert.Null(TrafficSystem.Instance());
            Assert.Empty(Cars);
        }
        finally
        {
            Runtime.FrameTime = 1f / 60f;
            CTSGlobals.ShowFPS = false;
        }
    }

    [Fact]
    public void Clock_TicksOnceASecond_DaySpeedScalesDaytime_KeyframesBlend_WrapsAtMidnight()
    {
        using var g = Start(() => Local.DayLength = 20);
        Light sun = Climate.SunLight;
        Camera sky = Runtime.FindByPath(Sky).GetComponent<Camera>();
        // Half way from sunrise (0.25: light 0.6, 180 m, sun at 0°) to noon (0.5: 1, 300 m, 90°).
        Climate.SetTime(0.375f);
        Assert.Equal(0.8f, sun.intensity, 3);
        Assert.Equal(45f, sun.transform.eulerAngles.x, 1);
        Assert.Equal(240f, sky.farClipPlane, 2);
        Assert.Equal(240f, RenderSettings.fogEndDistance, 2);
        Assert.Equal(60f, RenderSettings.fogStartDistance, 2);
        Assert.Equal(0.8f, RenderSettings.ambientLight.r, 3);
        Assert.Equal(0.8f, RenderSettings.skybox.GetColor("_Color").b, 3);

        // A tick a second adds 1/20 of a day, twice that by day.
        Climate.DaySpeed = 2f;
        Climate.SetTime(0.72f);
        var ticks = new List<(float time, float tod)>();
        for (int i = 0; i < 6; i++)
        {
            float tod = Climate.TimeOfDay;
            g.RunUntil(() => Climate.TimeOfDay != tod);
            ticks.Add((Time.time, Climate.TimeOfDay));
            if (i == 0)
            {
                // Sunset (0.75: 0.6, 180 m) to night (0: 0.05, 80 m), 0.28 of the way.
                Assert.Equal(0.446f, sun.intensity, 3);
                Assert.Equal(152f, sky.farClipPlane, 1);
            }
        }
        Assert.Equal(new[] { 0.82f, 0.87f, 0.92f, 0.97f, 0.02f, 0.07f }, ticks.Select(t => (float)Math.Round(t.tod, 3)));
        Assert.All(ticks.Skip(1).Zip(ticks), p => Assert.Equal(1f, p.First.time - p.Second.time, 1));
        // Past midnight the blend runs from night (0) to sunrise (0.25).
        Assert.Equal(0.05f + 0.55f * 0.28f, sun.intensity, 3);
        Assert.Equal(108f, sky.farClipPlane, 1);
    }

    [Fact]
    public void Night_From08To02_SwapsNightMaterials_SunOffAtNightLight_StreetLightsLitWhenStreamedInAtNight()
    {
        using var g = Start(() =>
        {
            Local.TimeOfDay = 0.9f;
            Local.TimeStart = Time.realtimeSinceStartup;
        });
        Assert.True(Runtime.FindByPath(StreetLamp).GetComponent<Light>().enabled);
        Assert.Equal(Color.yellow, Scenes.Lamp.color);
        Assert.True(Climate.SunLight.enabled);
        foreach ((float t, bool night) in new[] { (0.21f, false), (0.2f, true), (0.79f, false), (0.8f, true) })
        {
            Climate.SetTime(t);
            Assert.Equal(night, Climate.Night);
            Assert.Equal(night ? Color.yellow : Color.gray, Scenes.Lamp.color);
        }
        // At midnight the sun is at the night keyframe's 0.05 and switched off.
        Climate.SetTime(0f);
        Assert.False(Climate.SunLight.enabled);
        Climate.SetTime(0.1f);
        Assert.True(Climate.SunLight.enabled);

        // A level's day material takes over at once where it is in use.
        Climate.SetTime(0.5f);
        Climate.UpdateMaterials(new[] { new IWMaterialSwap { Base = Scenes.Lamp, Override = Scenes.Verge } });
        Assert.Equal(Color.green, Scenes.Lamp.color);
    }

    [Fact]
    public void Weather_RandomRollsStartAndStopTheRain_TheTrucksToo()
    {
        UnityEngine.Random.InitState(7);
        using var g = Start(() => Local.TimeOfDay = 0.5f);
        Runtime.FrameTime = 0.25f;
        try
        {
            // The first roll comes 45 to 75 s in, the weather then fades in over 5 s.
            g.RunUntil(() => Shown("Climate/Rain"), 20000);
            Assert.True(TruckRain);
            float started = Time.time;
            Assert.True(started >= 50f);
            // After a change the next roll waits 60 to 90 s.
            g.RunUntil(() => !Shown("Climate/Rain"), 20000);
            Assert.False(TruckRain);
            Assert.True(Time.time - started >= 60f);
            // The fade-out has reached the clear look: the next tick makes no jump.
            float fog = RenderSettings.fogEndDistance, tod = Climate.TimeOfDay;
            g.RunUntil(() => Climate.TimeOfDay != tod);
            Assert.InRange(RenderSettings.fogEndDistance - fog, -2f, 2f);
        }
        finally
        {
            Runtime.FrameTime = 1f / 60f;
        }
    }

    [Fact]
    public void SpawnSafety_SuspendResume_ReleasedCellTakesItsCars()
    {
        using var g = Start(() => Local.Traffic = true);
        TrafficSystem ts = TrafficSystem.Instance();
        Transform cell = World.Cells["8_7"].cell.transform;
        // Westbound cars still in 8_7 head for its west exit; eastbound ones have left it.
        Func<GameObject, bool> inCell = c => c.transform.forward.x < 0 && c.transform.position.x - cell.position.x > -45f;
        g.RunUntil(() => Cars.Count(inCell) > 0 && Cars.Count(c => !inCell(c)) > 0, 3000);

        MethodInfo safe = typeof(TrafficSystem).GetMethod("IsSafeSpawn", BindingFlags.NonPublic | BindingFlags.Instance);
        Vector3 truck = Truck.transform.position, car = Cars[0].transform.position;
        bool Safe(Vector3 p, string tag = "Untagged")
        {
            var probe = new GameObject("probe") { tag = tag };
            probe.transform.position = p;
            bool ok = (bool)safe.Invoke(ts, new object[] { probe.transform });
            UnityEngine.Object.DestroyImmediate(probe);
            return ok;
        }
        Assert.False(Safe(truck + new Vector3(0, 0, 10f)));
        Assert.True(Safe(truck + new Vector3(0, 0, -10.1f)));
        Assert.False(Safe(car + new Vector3(0, 0, 7.9f)));
        Assert.True(Safe(car + new Vector3(0, 0, 8.1f)));
        Assert.False(Safe(truck + new Vector3(0, 0, 30f), "NoTraffic"));
        Assert.False(Safe(truck + new Vector3(0, 0, 30f), "NoTruckSpawn"));

        // Suspended, the cars stand and none come; resumed, they drive on.
        ts.Suspend();
        GameObject[] cars = Cars;
        Vector3[] at = cars.Select(c => c.transform.position).ToArray();
        g.Frames(300);
        Assert.Equal(at, cars.Select(c => c.transform.position));
        Assert.Equal(cars, Cars);
        ts.Resume();
        g.Frames(2);
        Assert.All(cars, c => Assert.NotEqual(at[Array.IndexOf(cars, c)], c.transform.position));

        GameObject[] leaving = Cars.Where(inCell).ToArray(), staying = Cars.Except(leaving).ToArray();
        ts.ReleaseCell(cell);
        Assert.Equal(staying, Cars);
        Assert.All(leaving, c => Assert.False(c.activeSelf));
    }

    [Fact]
    public void LowFrameTimer_NotOnLowQuality_ResetByAFastSecond_SwitchesOnce()
    {
        using var g = Start(() => Local.GameQuality = Quality.eLow);
        try
        {
            Runtime.FrameTime = 1f / 15f;
            g.Frames(75);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Local.GameQuality = Quality.eMedium;
            g.Frames(38);
            Runtime.FrameTime = 1f / 60f;
            g.Frames(60);
            Runtime.FrameTime = 1f / 15f;
            float t = Time.time;
            g.RunUntil(() => QualitySettings.GetQualityLevel() != 1);
            Assert.InRange(Time.time - t, 3.5f, 4.2f);
            QualitySettings.SetQualityLevel(1);
            Local.GameQuality = Quality.eMedium;
            g.Frames(75);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
        }
        finally
        {
            Runtime.FrameTime = 1f / 60f;
        }
    }
}
