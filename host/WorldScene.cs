/*
 * Registers the loader and world scene builders with the runtime, and builds the world scene in
 * code. The world scene gets a main camera with three follow modes, an IWManager fed the prefabs
 * WorldAssets built, a climate with day, rain and snow settings, a CTSGameManager bound to the
 * catalogue and three input modes, and the interface: notification, messages, black overlay, and
 * the in-game menu with its dialogs. RegisterWorld must run before anything reads
 * WorldAssets.Cells or Assets, because it builds them and its traffic and services hooks extend
 * them.
 */
using System;
using UnityEngine;

/// <summary>The loader scene, the world scene "IW_World" (only what the code looks up or binds) and
/// the traffic scene it loads additively.</summary>
public static partial class Scenes
{
    /// <summary>
    /// CTSGameManager.TrafficLevel and RegisterTraffic's RegisterScene both take this name, so the
    /// scene the manager asks for is the one BuildTraffic makes.
    /// </summary>
    public const string TrafficScene = "IW_Traffic";
    /// <summary>The inspector's test vehicle, driven when the world is started without the menu
    /// (the host's --vehicle).</summary>
    public static int TestVehicle = 3;

    static partial void RegisterWorld()
    {
        // Runs before the two hooks below, which index WorldAssets.Cells[4] and replace
        // WorldAssets.Assets with a longer array.
        WorldAssets.Build();
        Runtime.RegisterScene("Levelloader", () => Add<LevelLoader>(null, "Loader"));
        Runtime.RegisterScene("IW_World", BuildWorld);
        RegisterTraffic();
        RegisterServices();
    }

    // Hooks of host/WorldTraffic.cs: the traffic scene and the weather, street light and effect zone assets.
    static partial void RegisterTraffic();
    /// <summary>
    /// BuildWorld calls this last with its new IWClimate; if no part of the class implements it, C#
    /// drops the call and the climate's material maps stay unset.
    /// </summary>
    static partial void AddWeather(IWClimate climate);
    // Hook of host/WorldServices.cs: the service parts of the world's assets.
    static partial void RegisterServices();

    static void BuildWorld()
    {
        Camera cam = Add<Camera>(null, "Main Camera");
        cam.gameObject.AddComponent<CameraSmoothFollow>();
        // Only CameraSmoothFollow starts enabled, so the main camera begins in follow mode.
        cam.gameObject.AddComponent<CameraFreeView>().enabled = false;
        cam.gameObject.AddComponent<CameraTopFollow>().enabled = false;

        IWManager iw = Add<IWManager>(null, "World");
        iw.CellPrefabs = WorldAssets.Cells;
        // This takes whatever array WorldAssets.Assets holds when BuildWorld runs; RegisterTraffic
        // replaces it with one that adds the street light, tree and effect zone at indexes 4 to 6.
        iw.AssetPrefabs = WorldAssets.Assets;
        // 100, the width each cell's ground box spans, so map cells line up edge to edge.
        iw.CellSize = WorldAssets.Size;

        GameObject climate = Node("Climate");
        // Both effect objects start inactive, in the order Snow then Rain.
        climate.AddComponent<IWEffectManager>().Effects = new[] { Node("Snow", climate, false), Node("Rain", climate, false) };
        IWClimate c = climate.AddComponent<IWClimate>();
        c.SunLight = Add<Light>(climate, "Sun");
        // The sky camera draws the far scenery, whose clip follows the climate's fog; the main
        // camera's far clip follows the quality setting.
        c.MainCam = Add<Camera>(cam.gameObject, "Sky Camera");
        // The time sets the sun's pitch in Climate as time*360-90. Night (0) gives -90, below the
        // horizon; Sunrise (0.25) gives 0, level; Noon (0.5) gives 90, overhead; Sunset (0.75)
        // gives 180.
        c.DayClimate = new[] { Climate("Night", 0f, 0.05f, 80), Climate("Sunrise", 0.25f, 0.6f, 180), Climate("Noon", 0.5f, 1f, 300), Climate("Sunset", 0.75f, 0.6f, 180) };
        // Rain and snow both use time 0; their light value (0.3 and 0.5) sets the sun intensity
        // and scales the ambient and sky colours.
        c.RainData = Climate("Rain", 0f, 0.3f, 120);
        c.SnowData = Climate("Snow", 0f, 0.5f, 100);

        GameObject ui = Node("UI");
        GameObject gmo = Node("GameManager");
        gmo.AddComponent<APIManager>();
        PerformanceStats ps = gmo.AddComponent<PerformanceStats>();
        ps.StatsLabel = Label(ui, "FPS");
        // It is added after APIManager and PerformanceStats on the same object, and is given the
        // camera, catalogue, traffic scene, light cargo prefab and test vehicle before any of its
        // methods run.
        CTSGameManager gm = gmo.AddComponent<CTSGameManager>();
        gm.MainCamera = cam;
        gm.GameDataPrefab = Catalogue.GameDataPrefab;
        gm.TrafficLevel = TrafficScene;
        gm.LightCargoPrefab = Catalogue.LightCargoPrefab;
        gm.LocalTestVehicle = TestVehicle;
        ButtonPlayerInput bi = Add<ButtonPlayerInput>(ui, "Buttons");
        bi.SteerLeftObject = Node("Left", bi.gameObject);
        bi.SteerRightObject = Node("Right", bi.gameObject);
        bi.AccelObject = Node("Accel", bi.gameObject);
        bi.BrakeObject = Node("Brake", bi.gameObject);
        AxisPlayerInput ai = Add<AxisPlayerInput>(ui, "Sliders");
        ai.Steering = Slider(ai.gameObject, "Steering", null);
        ai.Accelerator = Slider(ai.gameObject, "Accelerator", null);
        ai.Steering.value = ai.Accelerator.value = 0.5f;
        ai.SteerObject = ai.Steering.gameObject;
        ai.AccelObject = ai.Accelerator.gameObject;
        // Each mode passes through Controls so all three share the gear, engine, signal and horn
        // objects. The order gives Tilt index 0, Buttons 1 and Sliders 2 in PlayerInput.
        gm.PlayerInput = new[] { Controls(Tilt(ui)), Controls(bi), Controls(ai) };

        SSNotification n = Add<SSNotification>(ui, "Notification");
        n.Label = Label(n.gameObject, "Label");
        // The notification label fades from alpha 0 to 1.
        n.Tween = Tween<TweenAlpha>(n.Label.gameObject, t => { t.from = 0f; t.to = 1f; });
        gm.Notification = n;
        MessageManager mm = Add<MessageManager>(ui, "Messages");
        // Built like Dialog but with MessageUI added to the hidden fader.
        MessageUI mu = Fader(mm.gameObject, "Message", 0f, 1f, false).gameObject.AddComponent<MessageUI>();
        mu.TextLbl = Label(mu.gameObject, "Text");
        mu.ButtonLbl = ButtonLabel(mu.gameObject, "OK", mu.OnOk);
        mu.OtherBtn = Button(mu.gameObject, "Other", mu.OnOther).gameObject;
        mm.UI = mu;
        // A black overlay that starts fully transparent, with a half-second alpha tween, for
        // OverlayManager to work.
        UISprite black = Sprite(ui, "Overlay", Color.black);
        black.alpha = 0f;
        Tween<TweenAlpha>(black.gameObject, t => t.duration = 0.5f);
        black.gameObject.AddComponent<OverlayManager>();
        // The menu and the weather maps come after the climate and managers exist, since
        // AddWeather writes into c.
        BuildGameMenu(ui);
        AddWeather(c);
    }

    // The in-game menu: its buttons are wired by CTSGameManager.Start, the dialogs' buttons to the
    // dialogs as in the editor.
    static void BuildGameMenu(GameObject ui)
    {
        GameMenuHelper h = Add<GameMenuHelper>(ui, "Menu");
        GameObject m = h.gameObject;
        h.ExitButton = Button(m, "Exit", null);
        h.GPS = Button(m, "GPS", null);
        h.HelpButton = Button(m, "Help", null);
        h.Headlights = Button(m, "Headlights", null);
        h.HeadlightBeam = Button(m, "Beam", null, "LOW");
        // WidgetHelper keeps the beam button's caption, found even on inactive children, which
        // starts as "LOW".
        h.HeadlightBeam.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { h.HeadlightBeam.GetComponentInChildren<UILabel>(true) };
        h.Trailer = Button(m, "Trailer", null);
        // The trailer button carries two child nodes, Pickup then Deliver, held in that order by
        // its WidgetHelper.
        h.Trailer.gameObject.AddComponent<WidgetHelper>().Objects = new[] { Node("Pickup", h.Trailer.gameObject), Node("Deliver", h.Trailer.gameObject) };
        h.FuelBtn = Button(m, "FuelStation", null);
        h.TollBtn = Button(m, "Toll", null);
        h.TakeJobBtn = Button(m, "TakeJob", null);
        // These five context buttons start hidden; the others stay visible.
        foreach (UIButton b in new[] { h.HeadlightBeam, h.Trailer, h.FuelBtn, h.TollBtn, h.TakeJobBtn }) b.gameObject.SetActive(false);
        h.CruiseControl = Button(m, "Cruise", null);
        h.Wipers = Button(m, "Wipers", null);
        h.DevCompleteMission = Button(m, "Dev", null);
        // The driver camera button sits under its own "Camera" node, and CameraName is its caption
        // label.
        h.DriverCamera = Button(Node("Camera", m), "DriverCamera", null);
        h.CameraName = h.DriverCamera.GetComponentInChildren<UILabel>(true);
        h.Debug = Label(m, "Debug");
        h.Funds = Label(m, "Funds");
        Tween<TweenScale>(h.Funds.gameObject, t => t.from = new Vector3(1.2f, 1.2f, 1f));
        h.RouteDistance = Label(m, "RouteDistance");
        Tween<TweenScale>(h.RouteDistance.gameObject, t => t.from = new Vector3(1.2f, 1.2f, 1f));
        h.RouteDistance.gameObject.SetActive(false);
        h.Speed = Label(m, "Speed");
        h.Fuel = Sprite(Node("FuelGauge", m), "Fuel", Color.green);
        // Starts inactive.
        h.Network = Node("Network", m, false);

        // A hidden panel whose four buttons are left unbound here, like the menu's.
        GameObject q = Node("QuitConfirm", ui, false);
        h.QuitConfirm = q;
        h.QuitYes = Button(q, "Yes", null);
        h.QuitNo = Button(q, "No", null);
        h.QuitApp = Button(q, "QuitApp", null);
        h.DitchCargo = Button(q, "Ditch", null);

        // Each Dialog starts hidden; its buttons call the dialog's own handlers, and only the
        // labels the dialog rewrites are kept.
        BuyFuelUI bf = Dialog<BuyFuelUI>(ui, "BuyFuel");
        bf.AmountLbl = Label(bf.gameObject, "Amount");
        bf.PayLbl = ButtonLabel(bf.gameObject, "Buy", bf.OnBuy);
        bf.AdLbl = ButtonLabel(bf.gameObject, "Ad", bf.OnAd);
        Button(bf.gameObject, "Cancel", bf.OnCancel);
        h.BuyFuel = bf;
        HelpUI help = Dialog<HelpUI>(ui, "HelpDialog");
        help.PayLbl = ButtonLabel(help.gameObject, "Pay", help.OnBuyMoney);
        help.AdLbl = ButtonLabel(help.gameObject, "Ad", help.OnBuyAds);
        Button(help.gameObject, "Cancel", help.OnBuyCancel);
        h.Help = help;
        TollUI toll = Dialog<TollUI>(ui, "TollDialog");
        toll.TitleLbl = Label(toll.gameObject, "Title");
        toll.PayLbl = ButtonLabel(toll.gameObject, "Pay", toll.OnBuy);
        toll.AdLbl = ButtonLabel(toll.gameObject, "Ad", toll.OnAd);
        Button(toll.gameObject, "Cancel", toll.OnCancel);
        h.Toll = toll;
        RewardUI r = Dialog<RewardUI>(ui, "Reward");
        r.RewardLbl = Label(r.gameObject, "Reward");
        r.DistanceLbl = Label(r.gameObject, "Distance");
        r.FuelLbl = Label(r.gameObject, "Fuel");
        r.BonusLbl = Label(r.gameObject, "Bonus");
        r.ChallengeLbl = Label(r.gameObject, "Challenge");
        r.TotalLbl = Label(r.gameObject, "Total");
        r.AdLbl = ButtonLabel(r.gameObject, "BonusAd", r.OnBonusAd);
        Button(r.gameObject, "OK", r.OnOk);
        h.Reward = r;

        SimpleGPSUI gps = Add<SimpleGPSUI>(ui, "GPSDialog");
        // Three parallel arrays of length 2: Depots[i], DepotNames[i] and DepotIcons[i] belong to
        // the same row i.
        gps.Depots = new UIButton[2];
        gps.DepotNames = new UILabel[2];
        gps.DepotIcons = new UISprite[2];
        for (int i = 0; i < 2; i++)
        {
            gps.Depots[i] = Button(gps.gameObject, "Depot" + i, gps.OnDepot);
            gps.DepotNames[i] = gps.Depots[i].GetComponentInChildren<UILabel>(true);
            gps.DepotIcons[i] = Sprite(gps.Depots[i].gameObject, "Logo", Color.white);
        }
        gps.JobRow = Button(gps.gameObject, "Job", gps.OnJob).gameObject;
        Button(gps.gameObject, "Fuel", gps.OnFuel);
        Button(gps.gameObject, "Close", gps.OnClose);
        // The GPS dialog is a plain component rather than a fader, so it is hidden by deactivating
        // its object.
        gps.gameObject.SetActive(false);
        h.SimpleGPS = gps;

        JobDestinationUI jd = Dialog<JobDestinationUI>(ui, "JobDestination");
        jd.Description = Label(jd.gameObject, "Description");
        jd.Weight = Label(jd.gameObject, "Weight");
        jd.Grid = Add<UIGrid>(Add<UIScrollView>(jd.gameObject, "Scroll").gameObject, "Grid");
        jd.CacheParent = Node("Cache", jd.gameObject, false).transform;
        jd.HeavyColor = Color.red;
        jd.MediumColor = Color.yellow;
        jd.SelectedColor = Color.green;
        jd.DeselectedColor = Color.white;
        // The row is a prefab, so it is built once here and not placed in the scene.
        GameObject row = Runtime.CreatePrefab("Destination");
        row.AddComponent<UISprite>();
        row.AddComponent<Tag>();
        // Toggles that share a nonzero group act as one choice, so selecting one destination row
        // deselects the others.
        row.AddComponent<UIToggle>().group = 9;
        // The row's widgets are kept in this order: logo sprite, name, distance, reward.
        row.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { Sprite(row, "Logo", Color.white), Label(row, "Name"), Label(row, "Distance"), Label(row, "Reward") };
        jd.DestinationPrefab = row;
        Button(jd.gameObject, "Take", jd.OnTakeJob);
        Button(jd.gameObject, "Cancel", jd.OnCancelJob);
        h.JobDest = jd;
    }

    /// <summary>A hidden dialog that fades in with its TweenAlpha.</summary>
    static T Dialog<T>(GameObject parent, string name) where T : Component => Fader(parent, name, 0f, 1f, false).gameObject.AddComponent<T>();

    /// <summary>The caption label of a new button.</summary>
    static UILabel ButtonLabel(GameObject parent, string name, Action onClick) => Button(parent, name, onClick).GetComponentInChildren<UILabel>(true);

    // The controls every input mode shares: gears, engine start/stop, turn signals, horn.
    static PlayerInput Controls(PlayerInput pi)
    {
        // Adds the same set of nodes under any input mode's object and returns it, so it can wrap
        // each mode where the array is built.
        GameObject go = pi.gameObject;
        pi.GearUpObject = Node("GearUp", go);
        pi.GearDownObject = Node("GearDown", go);
        pi.GearLabel = Label(go, "Gear");
        pi.EngineObject = Node("Engine", go);
        pi.EngineLabel = Label(pi.EngineObject, "Label");
        pi.DirLeftObject = Node("DirLeft", go);
        // Each signal's Light child starts inactive; the right signal is built the same way.
        pi.DirLeftLight = Node("Light", pi.DirLeftObject, false);
        pi.DirRightObject = Node("DirRight", go);
        pi.DirRightLight = Node("Light", pi.DirRightObject, false);
        pi.HornObject = Node("Horn", go);
        return pi;
    }

    /// <summary>
    /// Derives all fog and sky values from three numbers. For Noon (0.5, 1, 300), fog runs from 75
    /// to 300, the far clip is 300, and ambient and sky are full white and blue. For Night (0,
    /// 0.05, 80), fog runs from 20 to 80 and both colours are scaled to 5%.
    /// </summary>
    static IWClimateData Climate(string name, float time, float light, float far) => new IWClimateData
    {
        name = name, time = time, SunIntensity = light, SunColor = Color.white, SunAngle = new Vector3(time * 360f - 90f, -30f, 0f),
        FogColor = Color.gray, FogStart = far / 4, FogEnd = far, AmbientColor = Color.white * light, SkyColor = Color.blue * light, CameraFarClip = far
    };
}
