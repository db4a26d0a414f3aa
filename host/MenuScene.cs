using System;
using UnityEngine;

/// <summary>What the Menu scene's builders share: the objects later sheets hang on or point at.</summary>
public class MenuContext
{
    public GameObject UIRoot, Sheets, CameraPaths;
    public MenuGameManager Game;
    public MenuSheetManager Manager;
    public WelcomeSheet Welcome;
    public GarageSheet Garage;
    public MessageUI Message;
}

public static partial class Scenes
{
    /// <summary>The Menu scene: only the objects the menu's code looks up or binds. The base here
    /// (game manager, sheet manager, Welcome and Garage sheets, messages, rating); the other sheets
    /// come from the Add* parts in their own files.</summary>
    static void BuildMenu()
    {
        var m = new MenuContext();
        GameObject cam = Node("MainCamera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        Light light = Add<Light>(null, "MainLight");
        light.type = LightType.Directional;
        m.CameraPaths = Node("CameraPaths");

        GameObject gm = Node("_GameManager_");
        gm.AddComponent<APIManager>();
        gm.AddComponent<AudioSource>().loop = true;
        gm.AddComponent<TweenVolume>().from = 0f;
        m.Game = gm.AddComponent<MenuGameManager>();
        m.Game.GameDataPrefab = Catalogue.GameDataPrefab;
        m.Game.MainLight = light;

        m.UIRoot = Node("UIRoot");
        m.Manager = m.UIRoot.AddComponent<MenuSheetManager>();
        m.Sheets = Node("Sheets", m.UIRoot);
        m.Manager.Overlay = Fader(m.UIRoot, "Overlay", 1f, 0f);
        m.Manager.BlackOverlay = Fader(m.UIRoot, "BlackOverlay", 1f, 0f);
        TweenAlpha nt = Fader(m.UIRoot, "Notification", 0f, 1f);
        SSNotification note = m.Manager.Notification = nt.gameObject.AddComponent<SSNotification>();
        note.Tween = nt;
        note.Label = Label(nt.gameObject, "Label");
        m.Game.SheetManager = m.Manager;
        m.Game.Sheets = m.Sheets;

        WelcomeSheet w = m.Game.WelcomeSheet = m.Welcome = Sheet<WelcomeSheet>(m, "Welcome");
        GameObject p = w.Objs[0];
        w.Version = Label(p, "Version");
        Funds(w);
        w.FuelBtn = Button(p, "Fuel", w.OnBuyFuel);
        w.FuelLevel = Label(w.FuelBtn.gameObject, "Level");
        w.FuelFace = Sprite(w.FuelBtn.gameObject, "Face", Color.white);
        Button(p, "Profile", w.OnProfileChange);
        Button(p, "Options", w.OnOptions);
        Button(p, "Shop", w.OnShop);
        Button(p, "Garage", w.OnGarage);
        w.ChallengeTween = Tween<TweenColor>(Button(p, "Challenge", w.OnChallenge).gameObject, t => t.to = Color.yellow);
        Button(p, "Start", w.OnStartGame);
        Button(p, "Facebook", w.OnFacebook);
        Button(p, "Exit", w.OnExitGame);
        w.StartEngine = new AudioClip { name = "StartEngine" };

        // No sheet type of the game edits profiles: a plain sheet with its way back.
        MenuSheet profile = w.ProfileSheet = Sheet<MenuSheet>(m, "Profile");
        profile.PrevSheet = w;
        profile.PrevAnim = w.ProfileAnim = CameraPath(m, "ToProfile", 1f);
        profile.ReversePrevAnim = true;
        Button(profile.Objs[0], "Back", profile.OnPrevButton);

        GarageSheet g = m.Game.GarageSheet = m.Garage = w.Garage = Sheet<GarageSheet>(m, "Garage");
        g.PrevSheet = w;
        g.PrevAnim = w.GarageAnim = CameraPath(m, "ToGarage", 1f);
        g.ReversePrevAnim = true;
        g.VehicleSpawnLocation = Node("VehicleSpawn").transform;
        p = g.Objs[0];
        Funds(g);
        g.LCD = Add<LCDVehicle>(p, "LCD");
        g.LCD.VehicleName = Label(g.LCD.gameObject, "Name");
        g.LCD.EnginePower = Label(g.LCD.gameObject, "Power");
        g.LCD.Property1 = Label(g.LCD.gameObject, "Torque");
        g.LCD.Property2 = Label(g.LCD.gameObject, "Gears");
        g.LCD.Property3 = Label(g.LCD.gameObject, "Jobs");
        g.LCD.Mileage = Label(g.LCD.gameObject, "Mileage");
        Button(p, "Vehicles", g.OnVehicles);
        Button(p, "Powertrain", g.OnPowertrain);
        Button(p, "Wheels", g.OnWheels);
        Button(p, "Paints", g.OnPaints);
        Button(p, "Accessories", g.OnAccessories);
        Button(p, "Shop", g.OnOpenShop);
        Button(p, "Back", g.OnPrevButton);

        // Modal message (the device-identifier notice among others) and the rating prompt.
        MessageManager mm = Add<MessageManager>(m.UIRoot, "Messages");
        TweenAlpha mt = Fader(mm.gameObject, "Message", 0f, 1f, false);
        MessageUI mu = mm.UI = w.Message = m.Message = mt.gameObject.AddComponent<MessageUI>();
        mu.TextLbl = Label(mt.gameObject, "Text");
        mu.ButtonLbl = Button(mt.gameObject, "OK", mu.OnOk).GetComponentInChildren<UILabel>(true);
        mu.OtherBtn = Button(mt.gameObject, "Other", mu.OnOther).gameObject;
        TweenAlpha rt = Fader(m.UIRoot, "Rate", 0f, 1f, false);
        RateUI rate = w.Rate = rt.gameObject.AddComponent<RateUI>();
        rate.RewardLbl = Label(rt.gameObject, "Reward");
        Button(rt.gameObject, "OK", rate.OnOk, "Rate");
        Button(rt.gameObject, "Later", rate.OnLater);

        AddOptionsSheets(m);
        AddGarageShops(m);
        AddStoreSheets(m);
    }

    // Options, advanced options, controls, exit and loading sheets.
    static partial void AddOptionsSheets(MenuContext m);
    // The vehicles, powertrain, wheels, paints and accessories sheets.
    static partial void AddGarageShops(MenuContext m);
    // Fuel and add-funds dialogs, shop and challenge sheets.
    static partial void AddStoreSheets(MenuContext m);

    /// <summary>A sheet under Sheets whose visuals (Objs) are its child "Panel".</summary>
    public static T Sheet<T>(MenuContext m, string name) where T : MenuSheet
    {
        T s = Add<T>(m.Sheets, name);
        s.Objs = new[] { Node("Panel", s.gameObject) };
        return s;
    }

    /// <summary>The funds label and the add-funds button of a sheet's panel.</summary>
    public static void Funds(CTSMenuSheet s)
    {
        s.Funds = Label(s.Objs[0], "Funds");
        Button(s.Objs[0], "AddFunds", s.OnAddFundsBtn, "+");
    }

    public static CameraPathAnimator CameraPath(MenuContext m, string name, float duration)
    {
        CameraPathAnimator a = Add<CameraPathAnimator>(m.CameraPaths, name);
        a.animationDuration = duration;
        return a;
    }
}
