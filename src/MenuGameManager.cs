/*
 * Starts the main menu. It finds or creates the shared game data object, loads the saved player
 * the first time the menu runs, gives every sheet the shared references, spawns the current
 * vehicle and shows the welcome sheet a few frames later. While the menu runs, Update takes
 * pending purchases and refunds from the local player and reports them to the server, whose
 * replies update owned items, vehicles, IAP ids and funds. On later visits it may show a video ad
 * and start a one-second timer that uploads queued stats one batch at a time, rescheduling itself
 * after each success.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;

public class MenuGameManager : MonoBehaviour
{
    public GameObject GameDataPrefab;
    public MenuSheetManager SheetManager;
    public GameObject Sheets;
    public WelcomeSheet WelcomeSheet;
    public GarageSheet GarageSheet;
    public Light MainLight;

    private vp_Timer _syncStatsTimer;
    private MenuSheet _firstSheet;
    /// <summary>
    /// A value of -1 means no target frame yet; the first Update sets it to five frames ahead.
    /// </summary>
    private int _initFrame = -1;
    private bool _initialized;
    private APIManager _api;
    private GameDataProperties _data;
    private LocalPlayer _local;

    /// <summary>
    /// Assigned in Awake and not reset in OnDestroy.
    /// </summary>
    private static MenuGameManager __instance;
    public static MenuGameManager Instance { get { return __instance; } }

    private void Awake()
    {
        // The data object is looked up by name so that an existing copy is reused; only when none
        // exists is the prefab instantiated and given that name, so later lookups find it.
        GameObject obj = GameObject.Find("_GameData_");
        if (obj == null)
        {
            obj = Object.Instantiate(GameDataPrefab);
            obj.name = "_GameData_";            
        }
        _data = obj.GetComponent<GameDataProperties>();

        // The longer screen side is divided by the shorter one, whatever the orientation. Below
        // 1.5 the main camera gets a 75 degree field of view (1024x768 gives 1.33); otherwise the
        // camera keeps its own value.
        if (Screen.width > Screen.height)
        {
            if ((float)Screen.width / (float)Screen.height < 1.5f) Camera.main.fieldOfView = 75f;
        }
        else
        {
            if ((float)Screen.height / (float)Screen.width < 1.5f) Camera.main.fieldOfView = 75f;
        }

        __instance = this;
    }

	// Use this for initialization
	void Start ()
    {        
        bool firstVisit = false;
        bool iosAsk = false;
        _local = LocalPlayer.Instance();
        _api = GetComponent<APIManager>();
        MenuSheet[] sheets = Sheets.GetComponentsInChildren<MenuSheet>(true);
        // SaveGameLoaded is set below on the LocalPlayer instance, so later Starts that get the
        // same instance skip loading and IAP setup.
        if (!_local.SaveGameLoaded)
        {
            // A failed load is treated as a fresh start: quality defaults come from the memory
            // check, the selected vehicle is marked owned and the identifier notice is queued.
            if (!_local.Load(_data))
            {
                Debug.Log("Unable to load saved data!");
                if (CTSGlobals.IsLowMemory())
                {
                    _local.GameQuality = Quality.eLow;
                    _local.Traffic = false;
                    QualitySettings.SetQualityLevel(0, true);
                }
                else
                {
                    QualitySettings.SetQualityLevel(1, true);
                }
                VehicleProperties vehicle = _data.GetVehicle(_local.VehicleID);
                if (vehicle != null) vehicle.Owned = true;
                iosAsk = true;
            }
            NGUITools.soundVolume = _local.SoundFxVolume;
            // Marks the first menu visit of this run.
            firstVisit = true;
            _local.SaveGameLoaded = true;
            IAPManager.Instance.Initialize(_local);
        }
        _local.RealGameplay = true;        

        GetComponent<TweenVolume>().to = _local.MusicVolume;

        foreach (MenuSheet sheet in sheets)
        {
            // The sheet list includes inactive children, so every sheet has its references before
            // any sheet is activated.
            sheet.Initialize(SheetManager, _api, _local, _data);
        }

        _firstSheet = WelcomeSheet;
        GarageSheet.SpawnVehicle(_local.VehicleID);      

        // Ads and stats sync start only when the menu is entered again, not on the first visit of
        // a run.
        if (!firstVisit)
        {
            if (_local.IsAds() && _local.Ads.IsVideoReady()) _local.Ads.ShowVideo();
        }
        
        if (!firstVisit)
        {
             // Runs SynchronizeStats once after one second; the sync callback schedules the next
             // run only after a success.
             _syncStatsTimer = vp_Timer.In(1.0f, new vp_Timer.Callback(SynchronizeStats), 1, 0.0f);
        }

        if (iosAsk) MessageManager.Instance.AddMessage("We use device identifiers to personalise your profile and ads.", "Info");
        MainLight.shadows = _local.IsShadows() ? LightShadows.Soft : LightShadows.None;
    }

    void Update()
    {
        // The first sheet is activated five frames after the first Update, not in Start. For
        // example, a first Update at frame 10 activates the sheet at frame 15; the exact-frame
        // check together with _initialized makes this happen once.
        if (_initFrame == -1) _initFrame = Time.frameCount + 5;

        if (!_initialized && _initFrame == Time.frameCount)
        {
            _initialized = true;
            SheetManager.ActivateSheet(_firstSheet, true);
        }

        // GetKey is true on every frame the key is held, so OnExitGame can be called repeatedly.
        if (Input.GetKey(KeyCode.Escape) && SheetManager.ActiveSheet == WelcomeSheet)
        {
            WelcomeSheet.OnExitGame();
        }

        // Only while online, at most one queued purchase and one refund are handled per frame;
        // while offline they stay queued.
        if (_local.Online)
        {
            Product p = _local.GetPurchase();
            if (p != null)
            {              
                // The purchase is removed from the queue and saved before the request goes out, so
                // the next frame does not send it again.
                _local.RemovePurchase(p);
                _local.Save(_data);
                SendIAPServer(p, p.receipt);
            }
            Product pr = _local.GetRefund();
            if (pr != null)
            {
                MessageManager.Instance.AddMessage("'" + pr.metadata.localizedTitle + "' has been refunded!", "Info");
                // The refunded IAP is locked locally right away, before the server answers.
                _data.LockLocalIap(pr.definition.id, _local);
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("id", _local.ActiveProfile.ID);
                args.Add("iapid", pr.definition.id);
                _api.SendRequest("/refundiap/", args, OnIAPRefundedCompleted, pr.definition.id);
            }
        }
    }

  
    /// <summary>
    /// Registers a promotion product with the server, using the fixed string "freeiap" in place of
    /// a store receipt.
    /// </summary>
    public void RegisterFreeIap(string iapid)
    {
        SendIAPServer(IAPManager.Instance.GetProduct(iapid), "freeiap");
    }

    /// <summary>
    /// The Product is passed as the request context so the reply handler can unlock it locally and
    /// complete it with the store.
    /// </summary>
    private void SendIAPServer(Product item, string receipt)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("id", _local.ActiveProfile.ID);
        args.Add("iapid", item.definition.id);
        args.Add("store", 0);
        args.Add("receipt", receipt);
        _api.SendRequest("/iap/", args, OnIAPServerCompleted, item);
    }

    /// <summary>
    /// On success the server's lists replace the local state: items and IAP ids are cleared and
    /// re-added, and the returned vehicles are marked owned with their jobs and mileage. If the
    /// selected vehicle is not among them, the first returned vehicle becomes selected and is
    /// spawned. Otherwise, if the active items changed, the garage model gets its properties
    /// reapplied.
    /// </summary>
    private void OnIAPRefundedCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            CTSMenuSheet sheet = SheetManager.ActiveSheet as CTSMenuSheet;

            bool itemsupdated = false;
            if (r.Dict.Contains("items"))
            {
                _local.ClearItems();
                IList itemlist = r.Dict["items"] as IList;
                foreach (object itemid in itemlist)
                {
                    // Numbers in the reply arrive boxed as long and are unboxed to long before
                    // narrowing to int, because casting a boxed long straight to int throws.
                    _local.AddItem((int)(long)itemid);
                }
                itemsupdated = _data.UpdateActiveItems();
            }

            if (r.Dict.Contains("vehicles"))
            {
                bool active = false;
                IList vehiclelist = r.Dict["vehicles"] as IList;
                VehicleProperties fvp = null;
                foreach (IList veh in vehiclelist)
                {
                    // Each vehicle entry is a list of id, jobs and mileage, in that order.
                    int id = (int)(long)veh[0];
                    int jobs = (int)(long)veh[1];
                    int mileage = (int)(long)veh[2];
                    VehicleProperties vp = _data.GetVehicle(id);
                    if (id == _local.VehicleID) active = true;
                    vp.Owned = true;
                    vp.Jobs = jobs;
                    vp.Mileage = mileage;
                    if (fvp == null) fvp = vp;
                }
                if (!active && fvp != null)
                {
                    _local.VehicleID = fvp.ID;
                    _local.Jobs = fvp.Jobs;
                    GarageSheet.SpawnVehicle(_local.VehicleID);
                }
                else if (itemsupdated)
                {
                    GarageSheet.ResetProperties();
                }
            }           

            // The IAP list is cleared even when the reply has no "iap" key, which leaves the
            // player with none.
            _local.ClearIap();
            if (r.Dict.Contains("iap"))
            {
                IList iap = r.Dict["iap"] as IList;
                foreach (string id in iap)
                {
                    _local.AddIap(id);
                }
            }

            if (sheet)
            {
                sheet.OnBuyIAPCompleted(r);
            }
        }
        else
        {
            SheetManager.Notification.Add(r.Error, true);
        }
    }

    /// <summary>
    /// On success the purchase is unlocked and recorded, funds take the server's value, and the
    /// state is saved before the purchase is completed with the store; free IAPs skip that store
    /// step. Unlike the refund handler, this one only adds items and vehicles and clears neither.
    /// </summary>
    private void OnIAPServerCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            Product item = r.Context as Product;
            if (item != null) _data.UnlockLocalIap(item.definition.id, _local);
            string iapid = SSTools.GetDictString("iapid", r.Dict);
            _local.AddIap(iapid);
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            _local.Save(_data);
            if (!_local.IsFreeIap(iapid)) IAPManager.Instance.CompletePurchase(item);

            CTSMenuSheet sheet = SheetManager.ActiveSheet as CTSMenuSheet;

            if (r.Dict.Contains("items"))
            {
                IList itemlist = r.Dict["items"] as IList;
                foreach (object itemid in itemlist)
                {
                    _local.AddItem((int)(long)itemid);
                }
            }

            if (r.Dict.Contains("vehicles"))
            {              
                IList vehiclelist = r.Dict["vehicles"] as IList;
                foreach (object id in vehiclelist)
                {
                    VehicleProperties vp = _data.GetVehicle((int)(long)id);
                    if (vp != null) vp.Owned = true;
                }
            }

            // Unsecured profiles get a longer message that recommends adding a password; secured
            // profiles get a short notification.
            if (!_local.ActiveProfile.Secure)
            {
                MessageManager.Instance.AddMessage("Thank You!\nTo protect your purchase we recommend that you add password to your account.\nFrom main menu go to 'Company' submenu.\n\n CTS Team", "Info");
            }
            else
            {
                SheetManager.Notification.Add("Thank you!\nPurchase Successful!", true);
            }

            if (sheet)
            {
                sheet.UpdateFunds();
                sheet.OnBuyIAPCompleted(r);
            }
        }
        else
        {
            // Each known error code is handled on its own: errIAPReceipt shows nothing, errFreeIAP
            // also clears the local free-IAP state, and any other error falls back to a general
            // message.
            if (r.Error == "errIAPReceipt")
            {
                // This response is ignored.
            }
            else if (r.Error == "errFreeIAP")
            {
                MessageManager.Instance.AddMessage("Sorry, this free product promotion has ended.\n\nCTS Team", "Info");
                _local.ClearFreeIap();
            }
            else if (r.Error == "errIAPUsed")
            {
                MessageManager.Instance.AddMessage("This purchase is used by another account!\nYou can retrieve your account from 'Company' menu. If it does not work please contact us at support@studio.example!\n\nCTS Team", "Info");
            }
            else
            {
                MessageManager.Instance.AddMessage("Sorry, there has been a problem to receive your purchase. Don't worrie, make sure you are connected to Insternet & restart the game! For more info please write to support@studio.example\n\nCTS Team", "Info");
            }
        }
    }

    /// <summary>
    /// Sends the next queued stats batch together with the profile's stat serial. It returns
    /// without rescheduling when the profile has no positive ID or no unique id, when offline, or
    /// when nothing is queued, and that ends the one-second sync loop.
    /// </summary>
    private void SynchronizeStats()
    {
        Profile pro = _local.ActiveProfile;
        if (pro.ID <= 0) return;
        if (string.IsNullOrEmpty(pro.UniqueId)) return;
        if (!_local.Online) return;

        Stats stat = pro.GetNextStats();
        if (stat != null)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("id", pro.ID);
            args.Add("serial", pro.StatSerial);            
            args.Add("stats", stat.StatDict);
            
            // While the server copy is out of date, the request also carries the full save and a
            // serial built from that save, the profile's save key and the API offset.
            if (!_local.ServerSaved)
            {
                string savedata = _local.GetSaveForServer(_data);                
                args.Add("save", savedata);
                args.Add("ss", LocalPlayer.GetSaveSerial(savedata, _local.ActiveProfile.SaveKey, _api.Offset));
            }

            // The lambda captures the profile and the batch, so the callback removes exactly the
            // batch that was sent.
            _api.SendRequest("/stats/", args, r => SyncStatsCallback(r, pro, stat));
        }
    }

    /// <summary>
    /// Every outcome removes the sent batch and saves, so a batch is never sent twice. Only success
    /// adopts the server's new serial and schedules the next upload. errSerial and errNoVehicle
    /// also mark the server copy as saved, while other errors leave ServerSaved as it was and stop
    /// the loop.
    /// </summary>
    private void SyncStatsCallback(APIResponse r, Profile pro, Stats s)
    {
        if (r.IsResponseSuccess())
        {
            pro.StatSerial = SSTools.GetDictInt("serial", r.Dict);
            pro.RemoveStats(s);
            _local.ServerSaved = true;
            _local.Save(_data);

            _syncStatsTimer = vp_Timer.In(1.0f, new vp_Timer.Callback(SynchronizeStats), 1, 0.0f);
        }
        else if (r.Error == "errSerial" || r.Error == "errNoVehicle")
        {            
            _local.ServerSaved = true;
            pro.RemoveStats(s);
            _local.Save(_data);            
        }
        else
        {
            pro.RemoveStats(s);
            _local.Save(_data);
        }
    }

    /// <summary>
    /// Cancels any pending sync so the timer does not call into a destroyed manager.
    /// </summary>
    void OnDestroy()
    {
        SheetManager.Notification.CancelActiveMessage(true);
        if (_syncStatsTimer != null)
        {
            _syncStatsTimer.Cancel();
            _syncStatsTimer = null;
        }
    }

    void OnApplicationPause(bool pauseState)
    {
        // _local is assigned in Start, so a pause before Start is ignored.
        if (_local != null) _local.Ads.OnPause(pauseState);
    }
}
