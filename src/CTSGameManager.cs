/*
 * Runs one driving session on top of CarGameManager. Start and Awake wire the input, HUD buttons,
 * climate and world loading; Update waits until IWManager reports ready, then spawns the saved
 * vehicle once. IWManager events keep the spawn cell, route arrows and distance label current,
 * while button handlers send server requests through Api whose callbacks handle jobs, fuel, tolls,
 * help and rewards. Shared state lives in _vim, _job, _activeCellEntry, _spawnNavigate and
 * _checkFuel, and most handlers dereference _vim, so they expect the vehicle to have been spawned.
 * Every quit path writes the vehicle's state into the profile before the menu scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

/// <summary>
/// The profile (_local), GameData, MainCamera, PerfStats, LocalTestVehicle, _localVehicle and
/// _gamepadInput are not declared here and come from CarGameManager; nearly every method reads or
/// writes them.
/// </summary>
public class CTSGameManager : CarGameManager
{
    /// <summary>
    /// One input object per InputMode value, indexed by casting the mode to int. When no gamepad is
    /// detected, only the entry matching the profile's mode is left active.
    /// </summary>
    public PlayerInput[] PlayerInput;

    public GameObject LightCargoPrefab;
    public GearboxType TestGearbox;
    public SSNotification Notification;
    /// <summary>
    /// Scene name loaded additively once the world is ready and traffic is enabled in the profile;
    /// OnAutoLowQuality unloads it again.
    /// </summary>
    public string TrafficLevel;

    /// <summary>
    /// Time.time captured in Start; OnQuit_Yes subtracts it to get the session's PlayTime in whole
    /// seconds.
    /// </summary>
    protected float _gameStartTime;
    protected Transform _spawnPoint;
    protected vp_Timer _fadeInTimer;
    protected GameMenuHelper _gmh;
    protected VehicleInputManager _vim;
    protected IWManager _iw;
    /// <summary>
    /// Becomes true on the first Update in which IWManager reports ready. It gates the deferred
    /// vehicle spawn and the minimap toggle.
    /// </summary>
    protected bool _managerready;
    protected APIManager _api;
    protected Job _job;
    /// <summary>
    /// Pools of inactive objects keyed by strings such as "t|&lt;trailer type&gt;|&lt;prefab
    /// index&gt;", "t|-1" for the generic light cargo and "c|&lt;cargo id&gt;" for cargo models.
    /// CreateCacheObject takes objects out and ReleaseCacheObject puts them back.
    /// </summary>
    protected Dictionary<string, BetterList<GameObject>> _objectCache = new Dictionary<string, BetterList<GameObject>>();
    /// <summary>
    /// Side from which the player entered the current cell. OnIWCellChanged and the spawn and
    /// map-change paths set it; arrow display and HelpResetVehicle read it.
    /// </summary>
    protected IWDirection _activeCellEntry;
    /// <summary>
    /// Set when the vehicle spawns without cargo. The next cell change then routes once to the
    /// nearest pickup and clears it; any explicit navigation also clears it.
    /// </summary>
    protected bool _spawnNavigate;
    /// <summary>
    /// Armed on spawn and cleared the first time the empty-tank message is shown, so that message
    /// appears once. The help callbacks re-arm it after refuelling.
    /// </summary>
    protected bool _checkFuel;
    protected Stats _stats;

    /// <summary>
    /// Looked up lazily on first read. Awake reads it before anything else, so the _api field used
    /// directly by Update and the toll, help and ad handlers is already filled.
    /// </summary>
    public APIManager Api
    {
        get
        {
            if (_api == null)
            {
                _api = GetComponent<APIManager>();
            }
            return _api;
        }
    }

    public VehicleInputManager VIM
    {
        get
        {
            return _vim;
        }
    }

    /// <summary>
    /// The first read adds a Stats entry to the active profile and tags it with the vehicle id;
    /// later reads reuse that entry, so all distance, fuel and job counts for this session collect
    /// in one record.
    /// </summary>
    public Stats Stats
    {
        get
        {
            if (_stats == null)
            {
                _stats = global::LocalPlayer.Instance().ActiveProfile.AddStats();
                _stats.VehicleId = this._local.VehicleID;
            }
            return _stats;
        }
    }

    /// <summary>
    /// Runs after Awake. The vehicle is not spawned here; LocalTestVehicle is only prepared, and
    /// Update spawns it once IWManager has finished loading the world started at the end of this
    /// method.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _iw = IWManager.Instance;
        _gameStartTime = Time.time;

        // Only the first joystick name is checked. A non-empty name creates a hidden gamepad input
        // object that is not saved with the scene, and every on-screen or keyboard PlayerInput
        // object is switched off.
        string[] names = Input.GetJoystickNames();
        if ((names.Length > 0)
            && (names[0].Length > 0))
        {
            GameObject gpgo = new GameObject("__gamepad__");
            gpgo.hideFlags = HideFlags.HideAndDontSave;
            this._gamepadInput = gpgo.AddComponent<GamepadPlayerInput>();
            for (int i = 0; i < PlayerInput.Length; i++)
            {
                PlayerInput pi = PlayerInput[i];
                pi.gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < PlayerInput.Length; i++)
            {
                PlayerInput pi = PlayerInput[i];
                // Exactly one entry is enabled: with InputMode cast to 1, PlayerInput[1] is
                // activated and all others are deactivated.
                pi.gameObject.SetActive((this._local.InputMode == (InputMode)i));
            }
        }

        // Any quality other than eLow gets a 260 far clip plane. eLow uses the 125 returned by
        // GetLowQualityCameraFarClip and also drops IWManager's asset quality to 1.
        if (this._local.GameQuality != Quality.eLow)
        {
            MainCamera.farClipPlane = 260.0f;
        }
        else
        {
            MainCamera.farClipPlane = GetLowQualityCameraFarClip();
            _iw.AssetQuality = 1;
        }
        this.PerfStats.ShowStats = CTSGlobals.ShowFPS;
        this.PerfStats.StatsLabel.gameObject.SetActive(CTSGlobals.ShowFPS);

        _gmh = GameMenuHelper.Instance;
        if (_gmh != null)
        {
            // In beta builds the developer "complete mission" button is rewired to toggle rain
            // through OnStartRain; outside beta both debug widgets are hidden.
            if (CTSGlobals.Beta)
            {
                _gmh.DevCompleteMission.onClick.Clear();
                _gmh.DevCompleteMission.onClick.Add(new EventDelegate(OnStartRain));
            }
            _gmh.DevCompleteMission.gameObject.SetActive(CTSGlobals.Beta);
            _gmh.Debug.gameObject.SetActive(CTSGlobals.Beta);

            _gmh.ExitButton.onClick.Add(new EventDelegate(this.OnExitButton));

            _gmh.QuitYes.onClick.Add(new EventDelegate(this.OnQuit_Yes));
            _gmh.QuitNo.onClick.Add(new EventDelegate(this.OnQuit_No));
            _gmh.DriverCamera.onClick.Add(new EventDelegate(this.ChangeCamera));
            _gmh.Trailer.onClick.Add(new EventDelegate(this.OnTrailerBtn));
            _gmh.FuelBtn.onClick.Add(new EventDelegate(this.OnFuelStationBtn));
            _gmh.TollBtn.onClick.Add(new EventDelegate(this.OnTollGateBtn));
            _gmh.GPS.onClick.Add(new EventDelegate(this.OnOpenGPSBtn));
            _gmh.CruiseControl.onClick.Add(new EventDelegate(this.OnCruiseControl));
            _gmh.QuitApp.onClick.Add(new EventDelegate(this.OnQuitApp));
            _gmh.HelpButton.onClick.Add(new EventDelegate(this.OnHelp));
            _gmh.Wipers.onClick.Add(new EventDelegate(this.OnWipersButton));
            _gmh.Headlights.onClick.Add(new EventDelegate(this.ChangeHeadlights));
            _gmh.HeadlightBeam.onClick.Add(new EventDelegate(this.ChangeBeam));
            _gmh.DitchCargo.onClick.Add(new EventDelegate(this.OnDitchCargo));
        }

        // A zero change leaves funds untouched but writes the current total into the HUD label and
        // plays its scale tween.
        UpdateFunds(0);
        // The screen is forced black first, and the fade-in is scheduled one second later, so the
        // world can begin loading behind the overlay; OnInitialFadeIn runs when the fade finishes.
        OverlayManager.Instance.SetBlack();
        _fadeInTimer = vp_Timer.In(1.0f, () => { OverlayManager.Instance.DoFadeIn(OnInitialFadeIn); });

        // For real gameplay the profile's vehicle becomes the pending spawn; Update spawns it once
        // the manager is ready and then resets LocalTestVehicle to -1.
        if (this._local.RealGameplay)
        {
            LocalTestVehicle = this._local.VehicleID;
        }
        
        // These four IWManager events drive route display and spawn-cell bookkeeping; each handler
        // casts its argument to the object layout that event sends.
        _iw.OnPathUpdated += new SSTools.CallbackArg(OnIWPathUpdated);
        _iw.OnTargetReached += new SSTools.CallbackArg(OnIWTargetReached);
        _iw.OnCellChanged += new SSTools.CallbackArg(OnIWCellChanged);
        _iw.OnNextTarget += new SSTools.CallbackArg(OnIWNextTarget);

        IWClimate.Instance.RainCallback += new SSTools.CallbackArg(OnRainStateChanged);
        
        // Advances the saved time of day by the fraction of a day that has passed since TimeStart,
        // then keeps only the fractional part. Example: TimeOfDay 0.9, 60 s elapsed, DayLength 300
        // gives 0.9 + 0.2 = 1.1, which wraps to 0.1.
        float todinc = (Time.realtimeSinceStartup - this._local.TimeStart)
                        / this._local.DayLength;
        float realtod = this._local.TimeOfDay + todinc;
        realtod -= Mathf.FloorToInt(realtod);
        
        IWClimate.Instance.CanRain = (this._local.RainMode == 0);
        // Only DayNightType 0 uses the profile's day length; every other type gets a fixed length
        // of 100001.
        IWClimate.Instance.DayLength = (this._local.DayNightType == 0) ? this._local.DayLength : 100001;

        // Type 1 pins the clock at 0.5 and type 2 at 0.0; type 0 and any other value use the
        // advanced real time of day.
        if (this._local.DayNightType == 0)
        {
            IWClimate.Instance.SetTime(realtod);
        }
        else if (this._local.DayNightType == 1)
        {
            IWClimate.Instance.SetTime(0.5f);
        }
        else if (this._local.DayNightType == 2)
        {
            IWClimate.Instance.SetTime(0.0f);
        }
        else
        {
            IWClimate.Instance.SetTime(realtod);
        }
        
        VehicleProperties vp = this.GameData.GetVehicle(this.LocalTestVehicle);
        if (vp)
        {
            IWClimate.Instance.SetState(vp.Snow, vp.Outside);
            // The world path defaults to IWManager.SavePath and is replaced by "Assets/Maps/" plus
            // the vehicle's WorldMap whenever the vehicle names one.
            string world = _iw.SavePath;
            if (!String.IsNullOrEmpty(vp.WorldMap))
            {
                string startCell;
                IWDirection entry;
                // Spawn cells look like "x_y Direction". A parsed x of -160 or less forces the map
                // to SouthAmerica.json; for example "-170_5 IWEast" gives cx = -170. Int32.Parse
                // throws if either half of the key is not an integer.
                if (!String.IsNullOrEmpty(vp.SpawnCell)
                    && ParseSpawn(vp.SpawnCell, out startCell, out entry))
                {
                    int xsep = startCell.IndexOf("_");
                    if (xsep >= 0)
                    {
                        int cx = Int32.Parse(startCell.Substring(0, xsep));
                        int cy = Int32.Parse(startCell.Substring(xsep + 1));
                        if (cx <= -160)
                        {
                            vp.WorldMap = "SouthAmerica.json";
                        }
                    }
                }
                world = "Assets/Maps/" + vp.WorldMap;
            }
            // World loading runs only when the vehicle record exists. Its completion is not
            // awaited here; Update polls IWManager.IsReady instead.
            _iw.LoadWorld(world);
        }
    }

    /// <summary>
    /// Runs before Start. For test sessions the editor-chosen LocalTestVehicle is copied into the
    /// profile, so every later GetVehicle(VehicleID) lookup refers to that vehicle.
    /// </summary>
    protected override void Awake()
    {
        APIManager testapi = this.Api; // implicitly ensures API manager is present

        base.Awake();
        if (!this._local.RealGameplay)
        {
            this._local.VehicleID = this.LocalTestVehicle;
        }
    }

    protected override void Update()
    {
        base.Update();
        // LocalTestVehicle is reset to -1 before spawning, so the spawn runs on exactly one frame.
        // Because this check comes before the readiness check below, the spawn happens on the
        // frame after PrepareGameplay has set up the spawn point.
        if (this._managerready && (this.LocalTestVehicle != -1))
        {
            int test = this.LocalTestVehicle;
            this.LocalTestVehicle = -1;
            this.SpawnLocalVehicle(test);
        }

        // Escape toggles the quit dialog: it closes an open dialog and unpauses, or otherwise
        // opens it and pauses.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (this._gmh.QuitConfirm.activeSelf)
            {
                this.OnQuit_No();
            }
            else
            {
                ShowQuitConfirm();
            }
        }
        // Runs on the first ready frame only. PrepareGameplay initialises the spawn cell in
        // IWManager, and the traffic scene is added on top of the current scene rather than
        // replacing it.
        if (!this._managerready && IWManager.Instance.IsReady())
        {
            this._managerready = true;
            this.PrepareGameplay();

            if (this._local.Traffic 
                && !String.IsNullOrEmpty(this.TrafficLevel))
            {
                SceneManager.LoadSceneAsync(this.TrafficLevel, LoadSceneMode.Additive);
            }
        }

        // The out-of-fuel prompt needs an exactly empty tank, a speed under 0.1 and no overlay
        // animation playing. Its button opens the help flow.
        if (this._checkFuel
            && this._vim 
            && (this._vim.GetFuelLevel() == 0.0f)
            && (Mathf.Abs(this._vim.Velocity) < 0.1f)
            && !OverlayManager.Instance.IsPlaying())
        {
            this._checkFuel = false;
            MessageManager.Instance.AddMessage("You have no fuel, call for help!",
                                         "Info",
                                         () => { this.OnHelp(); });
        }

        // The network indicator shows while an API request has been waiting more than one second,
        // or while N is held.
        this._gmh.Network.SetActive((this._api.WaitTime > 1.0f) || Input.GetKey(KeyCode.N));
    }

    /// <summary>
    /// Each key has its own pool. An empty pool first instantiates one copy at the given pose, so
    /// the Pop below always has an element. Reused objects are moved to pos and rot and
    /// reactivated, and the caller keeps the object until it hands it back through
    /// ReleaseCacheObject under the same key.
    /// </summary>
    public GameObject CreateCacheObject(string key, GameObject prefab, Vector3 pos, Quaternion rot)
    {
        if (!this._objectCache.ContainsKey(key))
        {
            this._objectCache.Add(key, new BetterList<GameObject>());
        }
        BetterList<GameObject> list = this._objectCache[key];
        if (list.size == 0)
        {
            list.Add(GameObject.Instantiate(prefab, pos, rot));
        }
        
        GameObject go = list.Pop();
        go.transform.position = pos;
        go.transform.rotation = rot;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Null objects are ignored. Released objects are deactivated and unparented, so they no longer
    /// follow a trailer or vehicle. A missing pool is created, so an object can be returned under a
    /// key that has never been used for CreateCacheObject.
    /// </summary>
    public void ReleaseCacheObject(string key, GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.SetActive(false);
        obj.transform.parent = null;
        if (!this._objectCache.ContainsKey(key))
        {
            this._objectCache.Add(key, new BetterList<GameObject>());
        }
        this._objectCache[key].Add(obj);
    }

    /// <summary>
    /// The argument is object[] { IWCell, TrafficWaypoint }. Directions are tested in the order
    /// East, West, North, South, and the first side that is both an exit of the cell and the side
    /// whose entry the start waypoint belongs to is recorded. If none matches, the previous entry
    /// and SpawnCell stay unchanged.
    /// </summary>
    private void OnIWCellChanged(object arg)
    {
        var carg = arg as object[];
        IWCell cell = carg[0] as IWCell;
        TrafficWaypoint start_point = carg[1] as TrafficWaypoint;
        string text = cell.GetKey();

        VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
        if (cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(start_point))
        {
            this._activeCellEntry = IWDirection.IWEast;
            // The enum's ToString yields names like "IWEast", so SpawnCell becomes for example
            // "3_4 IWEast"; ParseSpawn finds "East" inside that second token.
            vp.SpawnCell = text + " " + IWDirection.IWEast.ToString();
        }
        else if (cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(start_point))
        {
            this._activeCellEntry = IWDirection.IWWest;
            vp.SpawnCell = text + " " + IWDirection.IWWest.ToString();
        }
        else if (cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(start_point))
        {
            this._activeCellEntry = IWDirection.IWNorth;
            vp.SpawnCell = text + " " + IWDirection.IWNorth.ToString();
        }
        else if (cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(start_point))
        {
            this._activeCellEntry = IWDirection.IWSouth;
            vp.SpawnCell = text + " " + IWDirection.IWSouth.ToString();
        }

        // The sublevel name is appended only to the debug label text, after SpawnCell has already
        // been built from the bare key.
        if (_iw.Cells[cell.GetKey()].sublevel != null)
        {
            text += " - " + _iw.Cells[cell.GetKey()].sublevel.Name;
        }
        // Storing the current map name means a later reload from this SpawnCell uses the same map.
        vp.WorldMap = _iw.MapName;

        GameMenuHelper.Instance.Debug.text = text;

        // One-shot route to the nearest pickup after a cargo-free spawn. The first traffic entry
        // on the recorded side is used as the start, one route of destination type 3 is requested,
        // and light trucks pass FilterLightCargoCenters so that only matching cargo centres are
        // considered.
        if (this._spawnNavigate)
        {
            this._spawnNavigate = false;
            if (!String.IsNullOrEmpty(vp.SpawnCell))
            {
                string[] spawnarr = vp.SpawnCell.Split(' ');
                IWDirection dir = this._activeCellEntry;
                if (_iw.Cells.ContainsKey(spawnarr[0]))
                {
                    IWCell spawncell = _iw.Cells[spawnarr[0]].cell;
                    if ((spawncell != null) && (dir != IWDirection.IWNone))
                    {
                        start_point = null;
                        if (dir == IWDirection.IWNorth)
                        {
                            start_point = spawncell.TrafficNorthEntries[0];
                        }
                        else if (dir == IWDirection.IWSouth)
                        {
                            start_point = spawncell.TrafficSouthEntries[0];
                        }
                        else if (dir == IWDirection.IWWest)
                        {
                            start_point = spawncell.TrafficWestEntries[0];
                        }
                        else if (dir == IWDirection.IWEast)
                        {
                            start_point = spawncell.TrafficEastEntries[0];
                        }
                        
                        LightTruck lighttruck = _vim as LightTruck;
                        IWManager.IWRouteData[] rdlist;
                        if (lighttruck != null)
                        {
                            rdlist = _iw.FindDestinationRoute(spawncell, start_point, IWDestinationType.IWDestination3, 1, FilterLightCargoCenters);
                        }
                        else
                        {
                            rdlist = _iw.FindDestinationRoute(spawncell, start_point, IWDestinationType.IWDestination3, 1, null);
                        }
                        if (rdlist.Length > 0)
                        {
                            this.OnNavigateToPU(rdlist[0]);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Remaining cells are the path length minus the current index minus one. For example, a path
    /// of 5 at index 1 leaves 3 cells, which SetTravelingDistance shows as "18km".
    /// </summary>
    private void OnIWPathUpdated(object arg)
    {
        IWManager.IWRouteData rd = arg as IWManager.IWRouteData;
        if (rd != null)
        {
            this.SetTravelingDistance(rd.path.Count - rd.pathidx - 1);
        }
    }

    /// <summary>
    /// The argument is object[] { IWDestination, IWRouteData }. On arrival at a cargo centre that
    /// is the job's destination or delivery destination, parking is enabled once. The entry arrow
    /// uses the entry side of the route's last step, and the distance label is hidden at the end.
    /// </summary>
    private void OnIWTargetReached(object arg)
    {
        object[] oa = arg as object[];
        IWDestination dest = oa[0] as IWDestination;
        IWManager.IWRouteData rd = oa[1] as IWManager.IWRouteData;

        IWCargoCenter cc = dest.Asset as IWCargoCenter;
        if (cc)
        {
            IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();
            if (cell)
            {
                if (this._job != null)
                {
                    if ((cell.GetKey() == this._job.Destination) 
                        || (cell.GetKey() == this._job.DeliveryDestination))
                    {
                        if (!cc.IsParkingEnabled())
                        {
                            cc.EnableParking();
                        }
                    }
                }
                if ((rd != null) && (rd.path.Count > 0))
                {
                    IWDirection dir = rd.path[rd.path.Count - 1].entry;
                    cell.ResetDirectionArrows();
                    cell.ShowCargoEntryDirection(dir);
                }
            }
        }
        else
        {
            IWFuelStation fs = dest.Asset as IWFuelStation;
            if (fs != null)
            {
                IWFuelStationCell cell = fs.GetComponentInParent<IWFuelStationCell>();
                if (cell && rd != null && rd.path.Count > 0)
                {
                    IWDirection dir = rd.path[rd.path.Count - 1].entry;
                    cell.ResetDirectionArrows();
                    cell.ShowFuelEntryDirection(dir);
                }
            }
        }
        this._gmh.RouteDistance.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Same handling as OnIWTargetReached for the destination that has become the next target,
    /// except that the route distance label is left visible.
    /// </summary>
    private void OnIWNextTarget(object arg)
    {
        object[] oa = arg as object[];
        IWDestination dest = oa[0] as IWDestination;
        IWManager.IWRouteData rd = oa[1] as IWManager.IWRouteData;

        IWCargoCenter cc = dest.Asset as IWCargoCenter;
        if (cc)
        {
            IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();
            if (cell)
            {
                if (this._job != null)
                {
                    if ((cell.GetKey() == this._job.Destination) 
                        || (cell.GetKey() == this._job.DeliveryDestination))
                    {
                        if (!cc.IsParkingEnabled())
                        {
                            cc.EnableParking();
                        }
                    }
                }
                if ((rd != null) && (rd.path.Count > 0))
                {
                    IWDirection dir = rd.path[rd.path.Count - 1].entry;
                    cell.ResetDirectionArrows();
                    cell.ShowCargoEntryDirection(dir);
                }
            }
        }
        else
        {
            IWFuelStation fs = dest.Asset as IWFuelStation;
            if (fs != null)
            {
                IWFuelStationCell cell = fs.GetComponentInParent<IWFuelStationCell>();
                if (cell && rd != null && rd.path.Count > 0)
                {
                    IWDirection dir = rd.path[rd.path.Count - 1].entry;
                    cell.ResetDirectionArrows();
                    cell.ShowFuelEntryDirection(dir);
                }
            }
        }
    }

    /// <summary>
    /// Asks the server for jobs at a cargo centre once its cell has loaded. The pickup key is the
    /// cell key followed directly by the map name, and the centre and cell travel in the request
    /// context so that OnJobList can find them.
    /// </summary>
    public void OnCargoCenterLoaded(IWCargoCenter cc)
    {
        if (cc)
        {
            IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();
            Dictionary<string, object> postData = new Dictionary<string, object>();
            postData.Add("pu", cell.GetKey() + this._iw.MapName);
            postData.Add("id", this._local.ActiveProfile.ID);
            postData.Add("vehicleid", this._local.VehicleID);
            if (this.Api)
            {
                this.Api.SendRequest("/jobs/", postData, OnJobList, new object[]{ cc, cell });
            }
        }
    }
    
    /// <summary>
    /// Centres that are already initialised are skipped. Each job row becomes a Job whose Pickup is
    /// this cell's key. If the centre has since been deactivated, the parsed list is dropped and
    /// the centre stays uninitialised.
    /// </summary>
    private void OnJobList(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            IWCargoCenter cc = (r.Context as object[])[0] as IWCargoCenter;
            IWCargoCell cell = (r.Context as object[])[1] as IWCargoCell;

            if ((cc != null) && (!cc.Initialized))
            {
                if (r.Dict.Contains("jobs"))
                {
                    IList joblist = r.Dict["jobs"] as IList;
                    List<Job> listjobs = new List<Job>();
                    foreach (IList ji in joblist)
                    {
                        Job j = new Job(ji);
                        j.Pickup = cell.GetKey();
                        listjobs.Add(j);
                    }
                    if (cc.gameObject.activeInHierarchy)
                    {
                        // hascc tells the centre whether it belongs to the current job. For an
                        // international job it compares the delivery destination while Progress is
                        // 0 and the pickup cell otherwise; for a domestic job it compares
                        // Destination.
                        bool hascc = false;
                        if (this._job != null)
                        {
                            if (this._job.International)
                            {
                                if (this._job.Progress == 0)
                                {
                                    hascc = (this._job.DeliveryDestination == cell.GetKey());
                                }
                                else
                                {
                                    hascc = (this._job.Pickup == cell.GetKey());
                                }
                            }
                            else
                            {
                                hascc = (this._job.Destination == cell.GetKey());
                            }
                        }
                        cc.InitJobs(listjobs, hascc);
                    }
                }
            }
        }
        else
        {
            // Failed responses go through HandleResponseError, which offers a retry of the same
            // request.
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Called once when IWManager becomes ready. GetSpawnPoint also calls InitializeSpawn on the
    /// world manager, so it must run before the vehicle spawns.
    /// </summary>
    protected void PrepareGameplay()
    {
        this._spawnPoint = this.GetSpawnPoint(this.LocalTestVehicle);
    }

    /// <summary>
    /// Overrides the base value; Start and the base class use it when quality is eLow.
    /// </summary>
    protected override float GetLowQualityCameraFarClip()
    {
        return 125.0f;
    }

    /// <summary>
    /// Besides the base reduction, asset quality drops to 1. When a traffic system exists it is
    /// suspended, emptied and its additive scene unloaded; without one, nothing else happens.
    /// </summary>
    public override void OnAutoLowQuality()
    {
        base.OnAutoLowQuality();
        _iw.AssetQuality = 1;
        TrafficSystem ts = TrafficSystem.Instance();
        if (ts)
        {
            ts.Suspend();
            ts.Clear();
            SceneManager.UnloadSceneAsync(this.TrafficLevel);
        }
    }

    /// <summary>
    /// Takes a delta rather than a total. Server callbacks pass "server funds minus local funds" to
    /// reach the server's value: server 900 with local 1000 gives -100, so the result is 900. The
    /// label's TweenScale is replayed from the start on each call.
    /// </summary>
    public void UpdateFunds(int change)
    {
        this._local.Funds += change;
        this._gmh.Funds.text = this._local.Funds.ToString();
        TweenScale ts = this._gmh.Funds.GetComponent<TweenScale>();
        ts.ResetToBeginning();
        ts.PlayForward();
    }

    /// <summary>
    /// Runs when the first fade-in ends; the ad banner appears only for profiles with ads enabled.
    /// </summary>
    private void OnInitialFadeIn()
    {
        if (this._local.IsAds())
        {
            this._local.Ads.ShowBanner(true);
        }
    }

    public void OnExitButton()
    {
        this.ShowQuitConfirm();
    }

    /// <summary>
    /// Pauses the game by setting timeScale to 0 and pausing all audio. The ditch-cargo option
    /// appears only while a job is active and cargo is attached; _vim is read only when _job is not
    /// null.
    /// </summary>
    protected void ShowQuitConfirm()
    {
        this._gmh.QuitConfirm.SetActive(true);
        this._gmh.DitchCargo.gameObject.SetActive((this._job != null) && (this._vim.Cargo != null));
        Time.timeScale = 0.0f;
        AudioListener.pause = true;
    }

    /// <summary>
    /// PlayTime is overwritten with the whole seconds since Start, while Distance and Fuel
    /// accumulate. Time and audio are restored before the fade-out, and StartLevelLoad runs when it
    /// completes. RestartGameCallback also uses this path.
    /// </summary>
    public void OnQuit_Yes()
    {
        if (this._local.IsAds())
        {
            this._local.Ads.ShowBanner(false);
        }
        this.Stats.PlayTime = Mathf.RoundToInt(Time.time - this._gameStartTime);
        this.Stats.Distance += _vim.TravelDistance;
        this.Stats.Fuel += this._vim.GetFuelConsumed();
        this._local.LoadAdOnLevelLoad = true;
        this._gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1.0f;
        AudioListener.pause = false;
        OverlayManager.Instance.DoFadeOut(StartLevelLoad);
    }
    
    /// <summary>
    /// Closes the quit dialog and undoes ShowQuitConfirm's pause. OnHelp, the help callbacks and
    /// OnDitchCargo call it too, to close the dialog in case they were reached from it.
    /// </summary>
    public void OnQuit_No()
    {
        this._gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1.0f;
        AudioListener.pause = false;
    }
    
    /// <summary>
    /// Saves the camera and remaining fuel, but not the vehicle's position state, before quitting
    /// the application after an overlay cycle.
    /// </summary>
    public void OnQuitApp()
    {
        if (this._local.IsAds())
        {
            this._local.Ads.ShowBanner(false);
        }
        this._gmh.QuitConfirm.SetActive(false);
        VehicleInputManager vim = this._vim;
        if (vim != null)
        {
            this._local.DriveCam = vim.ActiveCamera;
            VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
            vp.Fuel = vim.GetFuelLevel();
        }
        this._local.Save(this.GameData);
        OverlayManager.Instance.DoCycle(() =>
        {
            Application.Quit();
        });
    }

    /// <summary>
    /// Writes the vehicle into the profile and loads the menu through the LevelLoader scene. The
    /// downward ray of 20 units checks only layer 12; a hit re-centres the world on that cell
    /// before the state is serialised.
    /// </summary>
    private void StartLevelLoad()
    {
        if (this._vim != null)
        {
            VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
            RaycastHit hit;
            if (Physics.Raycast(this._vim.transform.position, -Vector3.up, out hit, 20.0f, (1 << 12)))
            {
                IWCell cell = hit.collider.GetComponentInParent<IWCell>();
                UpdateWorldOrigin(cell);
                vp.State = this._vim.SerializeState();
                // A recorded spawn cell that does not start with the key of the cell under the
                // vehicle is replaced by the bare key with no direction. For example, "3_4 IWEast"
                // with the vehicle over "3_5" becomes "3_5", and ParseSpawn later reads that as
                // IWNone.
                if ((cell != null) 
                    && !String.IsNullOrEmpty(vp.SpawnCell) 
                    && !vp.SpawnCell.StartsWith(cell.GetKey()))
                {
                    vp.SpawnCell = cell.GetKey();
                }
            }
            else
            {
                // User might have quit with vehicle in the air, reset pos/rot
                vp.State = new Dictionary<string, object>();
            }
            this._local.DriveCam = this._vim.ActiveCamera;
            vp.SetClimate(IWClimate.Instance.Snow, IWClimate.Instance.Outside);
            vp.WorldMap = _iw.MapName;
            vp.Fuel = this._vim.GetFuelLevel();
            // The session's accumulated Stats distance is added to the vehicle's mileage, and
            // ServerSaved is cleared because the local profile now differs from the last server
            // copy.
            vp.Mileage += this.Stats.Distance;
            this._local.ServerSaved = false;
        }
        this._local.Save(this.GameData);
        CTSGlobals.NextLevelName = "menu";
        SceneManager.LoadScene("LevelLoader");
    }

    /// <summary>
    /// An empty SpawnCell falls back to the profile's default Spawn and is stored on the vehicle.
    /// Any non-empty string sets the entry side and initialises the spawn there; otherwise the
    /// spawn is "0_0" with no direction.
    /// </summary>
    protected override Transform GetSpawnPoint(int vehicleid)
    {
        string cell = null;
        VehicleProperties vp = this.GameData.GetVehicle(vehicleid);
        if (vp != null)
        {
            cell = vp.SpawnCell;
        }
        if (String.IsNullOrEmpty(cell))
        {
            vp.SpawnCell = this._local.Spawn;
            cell = vp.SpawnCell;
        }
        string startCell;
        IWDirection entry;
        if (this.ParseSpawn(cell, out startCell, out entry))
        {
        	this._activeCellEntry = entry;
            this._iw.InitializeSpawn(startCell, entry);
        }
        else
        {
            this._iw.InitializeSpawn("0_0", IWDirection.IWNone);
        }
        return this._iw.SpawnPoint;
    }

    /// <summary>
    /// Splits on spaces: the first token is the cell key and the second is searched for East, West,
    /// North, then South as substrings. "12_-3 IWNorth" gives "12_-3" and IWNorth, and "5_5" gives
    /// "5_5" with IWNone. It returns true for every non-empty input and false only for null or
    /// empty strings.
    /// </summary>
    protected bool ParseSpawn(string spawn, out string cell, out IWDirection entry)
    {
        cell = null;
        entry = IWDirection.IWNone;
        if (!String.IsNullOrEmpty(spawn))
        {
            string[] spawnarr = spawn.Split(' ');
            cell = spawnarr[0];
            if (spawnarr.Length > 1)
            {
                if (spawnarr[1].IndexOf("East") >= 0) 
                {
                   entry = IWDirection.IWEast;
                }
                else if (spawnarr[1].IndexOf("West") >= 0)
                {
                    entry = IWDirection.IWWest;
                }
                else if (spawnarr[1].IndexOf("North") >= 0)
                {
                    entry = IWDirection.IWNorth;
                }
                else if (spawnarr[1].IndexOf("South") >= 0)
                {
                    entry = IWDirection.IWSouth;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called once from Update after the world is ready. It adds an IWPlayer component if one is
    /// missing, caches the vehicle input manager, arms the fuel check and shows the camera index
    /// counted from 1.
    /// </summary>
    protected override void SpawnLocalVehicle(int vehicleID)
    {
        base.SpawnLocalVehicle(vehicleID);
        IWPlayer playerComponent = _localVehicle.AddMissingComponent<IWPlayer>();
        _vim = _localVehicle.GetComponent<VehicleInputManager>();
        this._checkFuel = true;
        GameMenuHelper.Instance.CameraName.text = String.Format("{0}", this._local.DriveCam + 1);
        // A detected gamepad overrides the profile's input mode; otherwise the PlayerInput entry
        // at the mode's index is used.
        PlayerInput pi = IsGamepad() ? this._gamepadInput : this.PlayerInput[(int)this._local.InputMode];

        GearboxType gearbox = this._local.Gearbox;
        if (!this._local.RealGameplay)
        {
            gearbox = this.TestGearbox;
        }
            
        // The saved state is applied before Initialize receives the vehicle data, input, camera
        // and gearbox; test sessions use TestGearbox instead of the profile's gearbox.
        _vim.DeserializeState(this.GameData.GetVehicle(vehicleID).State);
        _vim.Initialize(this.GameData.GetVehicle(vehicleID), 
                        pi,
                        this._local.DriveCam,
                        (int)gearbox);
        // Spawning with cargo restores the job from the cargo. The player is registered with
        // IWManager before navigation, because route searches start from IWPlayer.Instance.Cell.
        // An international job heads to the delivery destination while Progress is 0 and to the
        // pickup port otherwise.
        CargoBase cargo = _vim.Cargo;
        if (cargo != null)
        {
            this._spawnNavigate = false;
            _iw.InitializePlayer(playerComponent);
            this._job = cargo.Job;
            this._job.DestinationCompanyIcon = this._gmh.JobDest.FindSpriteName(this._job.DestinationCompany);
            if (_job.International)
            {
                if (_job.Progress == 0)
                {
                    this.NavigateToJobDestination(_job.DeliveryDestination);
                }
                else
                {
                    this.NavigateToJobDestination(_job.PickupPort);
                }
            }
            else if (!String.IsNullOrEmpty(this._job.Destination))
            {
                this.NavigateToJobDestination(_job.Destination);
            }
            // Spawning inside the job's target cargo cell enables parking on the first cargo
            // centre among that cell's assets.
            IWCargoCell incell = IWPlayer.Instance.Cell as IWCargoCell;
            if (incell && (_job != null))
            {
                if ((incell.GetKey() == this._job.Destination)
                    || (incell.GetKey() == this._job.DeliveryDestination))
                {
                    foreach (IWAsset a in incell.Assets)
                    {
                        IWCargoCenter cc = a as IWCargoCenter;
                        if (cc != null)
                        {
                            if (!cc.IsParkingEnabled())
                            {
                                cc.EnableParking();
                            }
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Spawning without cargo defers routing: the next OnIWCellChanged routes to the
            // nearest pickup.
            this._spawnNavigate = true;
            _iw.InitializePlayer(playerComponent);
        }

        // At night ChangeHeadlights runs once; it toggles the lights, which starts them on, and
        // updates the HUD.
        if (IWClimate.Instance.Night)
        {
            this.ChangeHeadlights();
        }
    }

    /// <summary>
    /// Route filter used for light trucks. It returns true only when the asset's custom dictionary
    /// holds a "CargoCenter" list with more than three elements whose element at index 2 converts
    /// to 0; anything else is rejected.
    /// </summary>
    private bool FilterLightCargoCenters(object arg)
    {
        IWAssetData ad = arg as IWAssetData;
        if (ad != null)
        {
            IDictionary dict = ad.custom as IDictionary;
            if ((dict != null) && dict.Contains("CargoCenter"))
            {
                IList cc = dict["CargoCenter"] as IList;
                // Index 2 is the depot's RegularTruck flag; a light truck serves the depots
                // without it (0).
                if (cc.Count > 3)
                {
                    return (Convert.ToInt32(cc[2]) == 0);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The vehicle returns the new camera index, which is shown counted from 1.
    /// </summary>
    public void ChangeCamera()
    {
        if (this._vim)
        {
            int result = this._vim.ChangeCamera();
            GameMenuHelper.Instance.CameraName.text = String.Format("{0}", result + 1);
        }
    }

    /// <summary>
    /// When the vehicle reports the lights on, the button turns green and the beam button appears;
    /// otherwise the button is white and the beam button is hidden.
    /// </summary>
    public void ChangeHeadlights()
    {
        if (this._localVehicle)
        {
            if (this._vim.ChangeHeadlights())
            {
                GameMenuHelper.Instance.Headlights.defaultColor = Color.green;
                this._gmh.HeadlightBeam.gameObject.SetActive(true);
            }
            else
            {
                GameMenuHelper.Instance.Headlights.defaultColor = Color.white;
                this._gmh.HeadlightBeam.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A beam result of 0 is labelled LOW and any other value HIGH; the first widget of the beam
    /// button must be a UILabel.
    /// </summary>
    public void ChangeBeam()
    {
        if (!this._vim)
        {
            return;
        }
        int result = this._vim.ChangeBeam();
        WidgetHelper wh = this._gmh.HeadlightBeam.GetComponent<WidgetHelper>();
        (wh.Widgets[0] as UILabel).text = (result == 0) ? "LOW" : "HIGH";
    }

    /// <summary>
    /// Toggles the object two levels above the camera label, which hides or shows the label
    /// together with its surrounding widgets.
    /// </summary>
    public void ShowDriverCamera(bool show)
    {
        GameMenuHelper.Instance.CameraName.cachedTransform.parent.parent.gameObject.SetActive(show);
    }

    public override TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        if (this._vim)
        {
            return this._vim.Waypoint;
        }
        return null;
    }

    /// <summary>
    /// Shows the trailer button while a cargo trigger is active and refreshes which of its two
    /// child objects is visible.
    /// </summary>
    public void OnCargoTriggered(bool triggered)
    {
        this._gmh.Trailer.gameObject.SetActive(triggered);
        if (triggered)
        {
            this.UpdateTrailerUI();
        }
    }

    /// <summary>
    /// Objects[0] is shown when there is no job and Objects[1] when there is one.
    /// </summary>
    private void UpdateTrailerUI()
    {
        WidgetHelper wh = this._gmh.Trailer.GetComponent<WidgetHelper>();
        if (this._job == null)
        {
            wh.Objects[0].SetActive(true);
            wh.Objects[1].SetActive(false);
        }
        else
        {
            wh.Objects[0].SetActive(false);
            wh.Objects[1].SetActive(true);
        }
    }

    /// <summary>
    /// Handles the trailer button in two ways. With cargo attached, delivery is completed when the
    /// cargo's centre is the job's destination, or for an international job its delivery
    /// destination. Without cargo, destinations are requested for the cargo at hand
    /// (CargoBase.current).
    /// </summary>
    protected void OnTrailerBtn()
    {
        IWPlayer iwp = IWPlayer.Instance;
        if (iwp == null)
        {
            return;
        }

        VehicleInputManager vim = this._vim;
        if (vim.Cargo)
        {
            IWCargoCenter cc = vim.Cargo.CargoCenter;
            if (cc)
            {
                IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();

                this._iw.HideDirectionArrows();
                cell.ResetDirectionArrows();

                if (cell.GetKey() == this._job.Destination || (this._job.International && (cell.GetKey() == _job.DeliveryDestination)))
                {
                    // The finish request is sent before the cargo is detached locally; OnFinishJob
                    // later shows the reward. Visible cargo is handed back to the centre, other
                    // cargo returns to its pool, and light trucks reactivate the centre's pickup.
                    Dictionary<string, object> postData = new Dictionary<string, object>();
                    postData.Add("id", this._local.ActiveProfile.ID);
                    postData.Add("jobid", this._job.ID);
                    this.Api.SendRequest("/finishjob/", postData, OnFinishJob);

                    CargoBase cb = vim.DetachCargo();
                    cb.CargoCenter = null;
                    cb.Job = null;
                    if (cb.IsVisibleCargo())
                    {
                        cc.Add(cb);
                    }
                    else
                    {
                        this.ReleaseCacheObject(cb.GetCacheKey(), cb.gameObject);
                    }
                    cc.RemoveParking();

                    LightTruck lighttruck = vim as LightTruck;
                    if (lighttruck != null)
                    {
                        cc.ActivatePickup(true);
                    }
                    this._job = null;
                    this._gmh.RouteDistance.gameObject.SetActive(false);
                    this._gmh.Trailer.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Light trucks cannot take a Trailer and get a notice instead. Otherwise the job's
            // destinations are requested with job, centre and cargo in the context, and the button
            // is hidden until the player chooses.
            CargoBase cb = CargoBase.current;
            if (cb == null)
            {
                return;
            }

            LightTruck lighttruck = vim as LightTruck;
            Trailer heavytrailer = cb as Trailer;
            if ((lighttruck != null) && (heavytrailer != null))
            {
                this.Notification.Add("You need heavy truck to attach trailers!", true);
                return;
            }

            Job job = cb.Job;
            IWCargoCenter cc = cb.CargoCenter;
            if (cc == null)
            {
                return;
            }
            Dictionary<string, object> postData = new Dictionary<string, object>();
            postData.Add("jobid", job.ID);
            postData.Add("cckey", job.Pickup + this._iw.MapName);
            postData.Add("id", this._local.ActiveProfile.ID);
            this.Api.SendRequest("/jobdest/", postData, OnJobDest, new object[]{ job, cc, cb });
            _gmh.Trailer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the reward, the bonus and optional challenge fields. The challenge shows its earlier
    /// count as total minus change: total 5 with change 1 shows 4 plus 1.
    /// </summary>
    private void OnFinishJob(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            int reward = SSTools.GetDictInt("reward", r.Dict);
            int bonus = SSTools.GetDictInt("bonus", r.Dict);

            string cobj = string.Empty;
            int ctotal = 0, cchange = 0;
            if (r.Dict.Contains("challenge"))
            {
                IDictionary cdict = r.Dict["challenge"] as IDictionary;
                cobj = SSTools.GetDictString("objective", cdict);   
                ctotal = SSTools.GetDictInt("total", cdict);
                cchange = SSTools.GetDictInt("change", cdict);
            }

            // DoCycle receives two actions: one re-centres the world, the other records the
            // delivery, saves, adds it to Stats, freezes the vehicle in first gear with camera and
            // input off, and opens the reward dialog. OnRewardOk re-enables the vehicle.
            OverlayManager.Instance.DoCycle(() =>
                                            {
                                                this.UpdateWorldOrigin(null);
                                            },
                                            () =>
                                            {
                VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
                vp.State = this._vim.SerializeState();
                vp.Jobs++;
                this._local.Jobs++;
                this._local.Save(this.GameData);
                this.Stats.Jobs++;
                // TravelDistance is read and then zeroed, so the next job's distance starts at
                // zero. The dialog receives it divided by 1000 in integer arithmetic, so 12345
                // becomes 12.
                int distance = this._vim.TravelDistance;
                this._vim.TravelDistance = 0;
                this.Stats.Distance += distance;
                this.Stats.Fuel += this._vim.GetFuelConsumed();
                
                this._vim.CameraScript.enabled = false;
                this._vim.enabled = false;
                Drivetrain dt = this._vim.GetComponent<Drivetrain>();
                dt.gear = dt.first;
                this._gmh.Reward.Show(this._local.AdValue,
                                      this._local.Ads.IsRewardedVideoReady(), 
                                      reward,
                                      distance / 1000,
                                      Mathf.RoundToInt(this._vim.GetFuelConsumed()), 
                                      bonus,
                                      cobj,
                                      (ctotal - cchange),
                                      cchange,
                                      OnRewardOk,
                                      OnRewardBonus);
                this._vim.ResetFuelConsumed();
            });
        }  
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Replaces the job's destinations with the server's list and opens the destination picker; the
    /// player's choice comes back through OnTakeJobDestination.
    /// </summary>
    private void OnJobDest(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            Job j = (r.Context as object[])[0] as Job;
            IWCargoCenter thiscc = (r.Context as object[])[1] as IWCargoCenter;
            CargoBase thiscb = (r.Context as object[])[2] as CargoBase;
            
            IList jlist = r.Dict["destinations"] as IList;
            j.ClearDestinations();
            foreach (IList jllist in jlist)
            {
                j.AddDestination(new JobDestination(jllist));
            }
            
            this._gmh.JobDest.Initialize(j, thiscc, thiscb);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Sends the chosen destination's index together with the pickup key (pickup cell plus map
    /// name); job, centre and cargo travel in the context for OnTakeJob.
    /// </summary>
    public void OnTakeJobDestination(Job j, JobDestination jd, IWCargoCenter cc, CargoBase cb)
    {
        Dictionary<string, object> postData = new Dictionary<string, object>();
        postData.Add("jobid", j.ID);
        postData.Add("destid", jd.Idx);
        postData.Add("cckey", j.Pickup + this._iw.MapName);
        postData.Add("id", this._local.ActiveProfile.ID);
        this.Api.SendRequest("/takejob/", postData, OnTakeJob, new object[] { j, cc, cb });
    }

    /// <summary>
    /// The destination field can be a list, which also sets Progress to 2, or a single string. The
    /// job is taken only when the returned jobid matches, at least one destination exists and the
    /// job's Destination is set.
    /// </summary>
    private void OnTakeJob(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            Job j = (r.Context as object[])[0] as Job;
            IWCargoCenter cc = (r.Context as object[])[1] as IWCargoCenter;
            CargoBase cb = (r.Context as object[])[2] as CargoBase;

            int jobid = SSTools.GetDictInt("jobid", r.Dict);
            IList desta = r.Dict["destination"] as IList;
            List<string> destList = new List<string>(4);

            if (desta != null)
            {
                j.Progress = 2;
                foreach (string ds in desta)
            	{
            		destList.Add(ds);
            	}
            }
            else
            {
                destList.Add(SSTools.GetDictString("destination", r.Dict));
            }
            j.TargetDestination = destList;
            if ((j.ID == jobid) 
                && (destList.Count > 0) 
                && !String.IsNullOrEmpty(j.Destination))
            {
                // Inside the overlay cycle the cargo moves from the centre to the vehicle, the
                // centre's pickup is deactivated, the distance and fuel so far go into Stats and
                // are reset, the state is saved and navigation starts toward the job destination.
                OverlayManager.Instance.DoCycle(() =>
                {
                    this.UpdateWorldOrigin(null);
                    cc.Remove(cb);
                    cb.CargoCenter = null;
                    this._vim.AttachCargo(cb);

                    Drivetrain dt = this._vim.GetComponent<Drivetrain>();
                    dt.gear = dt.first;
                    cc.ActivatePickup(false);
                    this.Stats.Distance += this._vim.TravelDistance;
                    this.Stats.Fuel += this._vim.GetFuelConsumed();
                    this._vim.ResetFuelConsumed();
                    this._vim.TravelDistance = 0;

                    VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
                    vp.State = this._vim.SerializeState();

                    this.NavigateToJobDestination(j.Destination);
                    this.Notification.Add("Job received!\n'" + this._job.Name + "'", true);
                });
                this._job = j;
            }
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Defaults to the player's cell and does nothing when there is no cell. SetWorldOrigin returns
    /// the shift that was applied; a zero vector means nothing moved, so nothing else needs to be
    /// adjusted.
    /// </summary>
    private void UpdateWorldOrigin(IWCell cell = null)
    {
        if (cell == null)
        {
            cell = IWPlayer.Instance.Cell;
        }
        if (cell == null)
        {
            return;
        }
        Vector3 mvdist = this._iw.SetWorldOrigin(cell.X, 
                                                 cell.Y);
        // After a shift, traffic is cleared and the vehicle is notified and has its distance
        // reference reset. The camera is moved by hand only when it has no parent; a parented
        // camera moves with its parent.
        if (mvdist != Vector3.zero)
        {
            TrafficSystem ts = TrafficSystem.Instance();
            if (ts != null)
            {
                ts.Clear();
            }
            if (MainCamera.transform.parent == null)
            {
                MainCamera.transform.position += mvdist;
            }

            this._vim.OnMapShift(mvdist);
            this._vim.ResetDistancePosition();
        }
    }
    
    /// <summary>
    /// The destination is a cell key "x_y"; "12_-3" gives x 12 and y -3. Any side of the target
    /// cell is accepted as an entry. On success the old arrows are replaced, the distance is shown
    /// and pending spawn navigation is cancelled.
    /// </summary>
    private void NavigateToJobDestination(string destination)
    {
        int sep = destination.IndexOf("_");
        int x = System.Convert.ToInt32(destination.Substring(0, sep));
        int y = System.Convert.ToInt32(destination.Substring(sep + 1));
        IWManager.IWRouteData rd = this._iw.SetRouteTarget(x, 
                                                           y, 
                                                           IWDirection.IWNorth |
                                                           IWDirection.IWSouth |
                                                           IWDirection.IWWest |
                                                           IWDirection.IWEast,
                                                           IWDestinationType.IWDestination3,
                                                           IWPlayer.Instance.Cell
                                                           );
        if (rd != null && rd.path.Count > 0)
        {
            this._iw.HideDirectionArrows();
            this.ShowStartDirectionArrows(rd);
            this.SetTravelingDistance(rd.path.Count - 1);
            this._spawnNavigate = false;
        }
    }

    /// <summary>
    /// Each remaining cell counts as 6 km, so 4 cells show "24km". A negative count hides the label
    /// without changing its text.
    /// </summary>
    private void SetTravelingDistance(int cells)
    {
        if (cells >= 0)
        {
            _gmh.RouteDistance.text = ((cells * 6).ToString()) + "km";
            TweenScale ts = this._gmh.RouteDistance.GetComponent<TweenScale>();
            if (ts != null)
            {
                ts.ResetToBeginning();
                ts.PlayForward();
            }
        }
        _gmh.RouteDistance.gameObject.SetActive(cells >= 0);
    }

    /// <summary>
    /// The funds flag is true when paying from funds and false when called after a rewarded video.
    /// The amount is the value passed in by the fuel dialog callback.
    /// </summary>
    public void BuyFuel(bool funds, int amount)
    {
        Dictionary<string, object> postData = new Dictionary<string, object>();
        postData.Add("id", this._local.ActiveProfile.ID);
        postData.Add("vehicleid", this._local.VehicleID);
        postData.Add("funds", funds);
        postData.Add("amount", amount);
        
        this.Api.SendRequest("/buyfuel/", postData, OnBuyFuelComplete);
    }

    /// <summary>
    /// The server returns absolute funds and an amount that is divided by 1000 before being added,
    /// so 45000 adds 45.0. "errNoFunds" gets its own notice, and any other error goes to the retry
    /// prompt.
    /// </summary>
    private void OnBuyFuelComplete(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            int funds = SSTools.GetDictInt("funds", r.Dict);
            int amount = SSTools.GetDictInt("amount", r.Dict);
            this.UpdateFunds(funds - this._local.Funds);
            this._vim.AddFuel(amount / 1000.0f);
            this.Notification.Add("Fuel added!", true);
        }
        else if (r.Error == "errNoFunds")
        {
            this.Notification.Add("Not enough money!", true);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// An integrity error leads only to a restart prompt. Any other error shows its text with a
    /// Retry button that resends the same URL, data, callback and context through _api.
    /// </summary>
    private void HandleResponseError(APIResponse r)
    {
        if (r.Error == Errors.INTEGRITY)
        {
            MessageManager.Instance.AddMessage("Your profile is out of sync\n" + 
                                               "with the server. Please restart\n" + 
                                               "the game.",
                                               "Restart",
                                               RestartGameCallback);
        }
        else
        {
            APIRequest req = r.Request;
        	MessageManager.Instance.AddMessage(r.Error,
                                               "Retry",
                                               () =>
                                               {
                this._api.SendRequest(req.Url, req.Data, r.Callback, r.Context);
            });
        }
    }

    /// <summary>
    /// Clears the session token, then takes the normal quit path, so stats and the profile are
    /// saved before the menu loads.
    /// </summary>
    private void RestartGameCallback()
    {
        this._local.Token = String.Empty;
        this.OnQuit_Yes();
    }
    
    /// <summary>
    /// Route suggestions are computed only when there is no job; with a job the GPS receives a null
    /// list. The search starts from the player's current waypoint, or else the first traffic entry
    /// of the current cell, and asks for up to 2 routes.
    /// </summary>
    private void OnOpenGPSBtn()
    {
        IWPlayer iwp = IWPlayer.Instance;
        LightTruck lighttruck = this._vim as LightTruck;
        IWManager.IWRouteData[] rdlist = null;
        
        // filter out light cargo centers for light trailers
        if (this._job == null)
        {
            if (lighttruck != null)
            {
                if (iwp.Waypoint)
                {
                    rdlist = _iw.FindDestinationRoute(iwp.Cell, iwp.Waypoint, IWDestinationType.IWDestination3, 2, FilterLightCargoCenters);
                }
                else
                {
                    BetterList<IWRoadData> ein = iwp.Cell.GetAllTrafficEntries(new BetterList<IWRoadData>(), new BetterList<IWRoadData>());
                    rdlist = _iw.FindDestinationRoute(iwp.Cell, ein[0].waypoint, IWDestinationType.IWDestination3, 2, FilterLightCargoCenters);
                }
            }
            else if (iwp.Waypoint)
            {
                rdlist = _iw.FindDestinationRoute(iwp.Cell, iwp.Waypoint, IWDestinationType.IWDestination3, 2, null);
            }
            else
            {
                BetterList<IWRoadData> ein = iwp.Cell.GetAllTrafficEntries(new BetterList<IWRoadData>(), new BetterList<IWRoadData>());
                rdlist = _iw.FindDestinationRoute(iwp.Cell, ein[0].waypoint, IWDestinationType.IWDestination3, 2, null);
            }
        }
        
        string[] names = null;
        string[] icons = null;
        if ((rdlist != null) && (rdlist.Length > 0))
        {
            names = new string[rdlist.Length];
            icons = new string[rdlist.Length];
            // For each route the cargo centre name is element 1 of the "CargoCenter" data in the
            // target cell; if a cell holds several such assets, the last one found sets the name
            // and icon.
            for (int i = 0; i < rdlist.Length; i++)
            {
                IWCellData content = _iw.Cells[rdlist[i].key];
                foreach (IWAssetData aset in content.assets)
                {
                    IDictionary rdict = aset.custom as IDictionary;
                    if (rdict != null)
                    {
                        if (rdict.Contains("CargoCenter"))
                        {
                            IList cc = rdict["CargoCenter"] as IList;
                            if (cc.Count > 1)
                            {
                                names[i] = (cc[1] as string);
                                icons[i] = this._gmh.JobDest.FindSpriteName(cc[1] as string);
                            }
                        }
                    }
                }
            }
        }
        this._gmh.SimpleGPS.Show(this._job, rdlist, names, icons);
    }

    /// <summary>
    /// Asks for one route of destination type 4 from the player's waypoint. A route with a path
    /// becomes the active route; otherwise the player is told no fuel station path exists.
    /// </summary>
    public void OnNavigateToFuel()
    {
        IWPlayer iwp = IWPlayer.Instance;
        this._iw.HideDirectionArrows();
        IWManager.IWRouteData[] rdlist = _iw.FindDestinationRoute(iwp.Cell, iwp.Waypoint, IWDestinationType.IWDestination4, 1, null);
        if (rdlist != null && rdlist.Length > 0 && rdlist[0].path != null)
        {
            this._spawnNavigate = false;
            this._iw.SetRoute(rdlist[0]);
            this.ShowStartDirectionArrows(rdlist[0]);
            this.SetTravelingDistance(rdlist[0].path.Count - 1);
        }
        else
        {
            this.Notification.Add("Unable to find path to fuel station!", true);
        }
    }
    
    /// <summary>
    /// Uses the same choice of target as the spawn path: an international job goes to the delivery
    /// destination at Progress 0 and to the pickup port otherwise; a domestic job goes to
    /// Destination. Nothing happens without a job.
    /// </summary>
    public void OnNavigateToJob()
    {
        this._iw.HideDirectionArrows();
        if (this._job != null)
        {
            if (this._job.International)
            {
                if (_job.Progress == 0)
                {
                    this.NavigateToJobDestination(_job.DeliveryDestination);
                }
                else
                {
                    this.NavigateToJobDestination(_job.PickupPort);
                }
            }
            else
            {
                NavigateToJobDestination(_job.Destination);
            }
        }
    }
    
    /// <summary>
    /// Applies a route that has already been computed and shows its arrows and distance. The
    /// route's path must not be null.
    /// </summary>
    public void OnNavigateToPU(IWManager.IWRouteData rd)
    {
        this._iw.SetRoute(rd);
        this.ShowStartDirectionArrows(rd);
        this.SetTravelingDistance(rd.path.Count - 1);
        this._spawnNavigate = false;
    }

    /// <summary>
    /// A route spanning more than one cell shows the exit of its first step. A one-cell route,
    /// where the target is the current cell, shows the entry arrow for _activeCellEntry instead.
    /// Cells other than fuel or cargo cells show both the entry and the exit.
    /// </summary>
    private void ShowStartDirectionArrows(IWManager.IWRouteData rd)
    {
        if (rd.path.Count == 0)
        {
            return;
        }
        IWCell cell = IWPlayer.Instance.Cell;
        IWFuelStationCell fscell = cell as IWFuelStationCell;
        IWCargoCell cccell = cell as IWCargoCell;
        IWDirection dir = rd.path[0].exit;
        if (fscell)
        {
            fscell.ResetDirectionArrows();
            if (rd.path.Count > 1)
            {
                fscell.ShowFuelExitDirection(dir);
            }
            else
            {
                fscell.ShowFuelEntryDirection(this._activeCellEntry);
            }
        }
        else if (cccell)
        {
            cccell.ResetDirectionArrows();
            if (rd.path.Count > 1)
            {
                cccell.ShowCargoExitDirection(dir);
            }
            else
            {
                cccell.ShowCargoEntryDirection(this._activeCellEntry);
            }
        }
        else if (cell && (rd.path.Count > 0))
        {
            cell.HideDirectionArrow();
            cell.ShowDirectionArrow(this._activeCellEntry, dir);
        }
    }

    /// <summary>
    /// Runs only with a ticket and consumes it first. An international job at Progress 1 overrides
    /// the target with the delivery map and port.
    /// </summary>
    public void OnChangeMap(IWChangeMap changeMap)
    {
        VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
        if (!vp.Ticket)
        {
            return;
        }
        vp.Ticket = false;

        string map = changeMap.MapName;
        string spawn = changeMap.Spawn;
        if ((this._job != null) && this._job.International && (this._job.Progress == 1))
        {
            map = this._job.DeliveryMap;
            spawn = this._job.DeliveryPort;

        }
        
        // Inside the overlay cycle the world is cleared and reloaded, and SpawnCell is nulled so
        // that the change-map check fires on the next cell change. The vehicle, route and player
        // are reset at the new spawn, and the clock is set to 0.5.
        OverlayManager.Instance.DoCycle(() =>
        {
            TrafficSystem ts = TrafficSystem.Instance();
            if (ts)
            {
                ts.Clear();
            }
            this._iw.ClearWorld();
            this._iw.SpawnCell = null; // force changemap on cell change
            this._iw.LoadWorld("Assets/Maps/" + map);
            
            IWDirection entry;
            string startCell;
            if (this.ParseSpawn(spawn, out startCell, out entry))
            {
                this._activeCellEntry = entry;
                this._iw.InitializeSpawn(startCell, entry);
                this._spawnPoint = this._iw.SpawnPoint;
                this.ResetVehiclePosition(this._spawnPoint);
                this._iw.ClearRoute();
                IWPlayer.Instance.Reset();
                this._iw.InitializePlayer(IWPlayer.Instance);
                this._vim.Waypoint = IWPlayer.Instance.Waypoint;
                // Worked case: ActivateFerry sets Progress 1, so the delivery map is loaded.
                // MapName then equals DeliveryMap, Progress becomes 0 and navigation targets the
                // delivery destination. On any other map a Progress of 0 becomes 2, and navigation
                // always goes to the pickup port.
                if ((_job != null) && (_job.International))
                {
                    if (this._iw.MapName == this._job.DeliveryMap)
                    {
                        if (_job.Progress > 0)
                        {
                            _job.Progress = 0;
                            this.NavigateToJobDestination(_job.DeliveryDestination);
                        }
                    }
                    else
                    {
                        if (_job.Progress > 0)
                        {
                            this.NavigateToJobDestination(_job.PickupPort);
                        }
                        else
                        {
                            _job.Progress = 2;
                            this.NavigateToJobDestination(_job.PickupPort);
                        }
                    }
                }
                this._local.ServerSaved = false;
                
                IWClimate.Instance.SetTime(0.5f);
                Resources.UnloadUnusedAssets();
            }
        });
    }

    /// <summary>
    /// A change-map asset that loads while the vehicle holds a ticket is activated right away, so a
    /// ticket bought earlier still works after the cell reloads.
    /// </summary>
    public void OnChangeMapLoaded(IWChangeMap m)
    {
        VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
        if (vp != null && vp.Ticket)
        {
            m.Activate();
        }
    }

    /// <summary>
    /// Does nothing until the world manager is ready; afterwards each call flips the minimap's
    /// visibility.
    /// </summary>
    private void OnMinimap()
    {
        if (!this._managerready)
        {
            return;
        }
        IWMinimap mm = IWMinimap.Instance;
        mm.Show(!mm.IsVisible());
    }

    /// <summary>
    /// Both NPC helpers act only on the player's current cell and do nothing when there is no
    /// player or cell.
    /// </summary>
    public void SuspendNPCs()
    {
        if (IWPlayer.Instance)
        {
            IWPlayer iwp = IWPlayer.Instance;
            if (iwp.Cell != null)
            {
                iwp.Cell.SuspendNPCs();
            }
        }
    }
    
    public void ResumeNPCs()
    {
        if (IWPlayer.Instance)
        {
            IWPlayer iwp = IWPlayer.Instance;
            if (iwp.Cell != null)
            {
                iwp.Cell.ResumeNPCs();
            }
        }
    }

    /// <summary>
    /// The fuel button is shown only for vehicles with at least one fuel tank.
    /// </summary>
    public void OnFuelStation(bool entered)
    {
        Drivetrain dt = this._localVehicle.GetComponent<Drivetrain>();
        if (dt.fuelTanks.Length > 0)
        {
            this._gmh.FuelBtn.gameObject.SetActive(entered);
        }
    }

    /// <summary>
    /// Last toll gate passed to OnTollGate; the exit call overwrites it with whatever gate that
    /// call passes. The purchase and ad callbacks open this gate.
    /// </summary>
    private IWTollGate _iwTollGate;
    
    public void OnTollGate(bool entered, IWTollGate tg)
    {
        this._gmh.TollBtn.gameObject.SetActive(entered);
        this._iwTollGate = tg;
    }
    
    /// <summary>
    /// Requires a speed of at most 1.0. Camera control is disabled while the toll dialog is open,
    /// and each of the three callbacks turns it back on.
    /// </summary>
    public void OnTollGateBtn()
    {
        Drivetrain dt = this._localVehicle.GetComponent<Drivetrain>();
        if (dt.velo > 1.0f)
        {
            this.Notification.Add("You have to Stop!", true);
            return;
        }
        this._vim.CameraScript.enabled = false;

        OverlayManager.Instance.DoCycle(() =>
        {
            this.UpdateWorldOrigin(null);
            this._gmh.Toll.Show(this._local.AdValue,
                               this._iwTollGate,
                               this._local.Ads.IsRewardedVideoReady(),
                               OnBuyTollCallback,
                               OnAdsTollCallback,
                               OnCancelTollCallback);
        });
    }
    
    private void OnBuyTollCallback()
    {
        this._vim.CameraScript.enabled = true;
        Dictionary<string, object> postData = new Dictionary<string, object>();
        postData.Add("id", this._local.ActiveProfile.ID);
        postData.Add("token", this._local.Token);
        // The price is the profile's ad value times the gate's multiplier: an ad value of 50 and
        // PriceInAdValue of 3 charge 150.
        postData.Add("amount", this._local.AdValue * this._iwTollGate.PriceInAdValue);
        this._api.SendRequest("/pay/", postData, OnPayTollCompleted);
    }
    
    private void OnAdsTollCallback()
    {
        this._vim.CameraScript.enabled = true;
        // The /ad/ request is sent only from the rewarded-video callback; consume=true spends the
        // ad credit on the toll.
        this._local.Ads.ShowRewardedVideo(
            () =>
            {
                Dictionary<string, object> postData = new Dictionary<string, object>();
                postData.Add("id", this._local.ActiveProfile.ID);
                postData.Add("token", this._local.Token);
                postData.Add("consume", true);
                this._api.SendRequest("/ad/", postData, OnAdTollCompleted);
            });
    }

    /// <summary>
    /// The server returns a new token, which replaces the stored one. A gate marked as a ferry also
    /// activates map change.
    /// </summary>
    private void OnAdTollCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            this._local.Token = SSTools.GetDictString("token", r.Dict);
            if (this._iwTollGate)
            {
                this._iwTollGate.Open();
                this._gmh.TollBtn.gameObject.SetActive(false);
                if (this._iwTollGate.Ferry)
                {
                    this.ActivateFerry();
                }
            }
        }
        else
        {
            HandleResponseError(r);
        }
    }
    
    private void OnCancelTollCallback()
    {
        this._vim.CameraScript.enabled = true;
    }

    /// <summary>
    /// Same outcome as the ad path, with funds set to the server's total through the delta passed
    /// to UpdateFunds.
    /// </summary>
    private void OnPayTollCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            this._local.Token = SSTools.GetDictString("token", r.Dict);
            int funds = SSTools.GetDictInt("funds", r.Dict);

            this.UpdateFunds(funds - this._local.Funds);
            if (this._iwTollGate)
            {
                this._iwTollGate.Open();
                this._gmh.TollBtn.gameObject.SetActive(false);
                if (this._iwTollGate.Ferry)
                {
                    this.ActivateFerry();
                }
            }
        }
        else if (r.Error == "errNoFunds")
        {
            this.Notification.Add("Not enough money!", true);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Activates the first IWChangeMap asset in the player's cell, marks an international job as
    /// Progress 1 and grants the ticket that OnChangeMap consumes.
    /// </summary>
    private void ActivateFerry()
    {
        IWCell cell = IWPlayer.Instance.Cell;
        if (cell != null)
        {
            foreach (IWAsset a in cell.Assets)
            {
                IWChangeMap cm = a as IWChangeMap;
                if (cm != null)
                {
                    cm.Activate();
                    break;
                }
            }
        }

        if ((this._job != null) && this._job.International)
        {
            this._job.Progress = 1;
        }
        VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
        vp.Ticket = true;
        this._local.ServerSaved = false;
    }

    /// <summary>
    /// Requires a speed of at most 1.0 and a vehicle with a fuel tank. Capacity and current fuel
    /// come from the first tank only, and the state is saved inside the overlay cycle before the
    /// purchase dialog opens.
    /// </summary>
    public void OnFuelStationBtn()
    {
        Drivetrain dt = this._localVehicle.GetComponent<Drivetrain>();
        if (dt.velo > 1.0f)
        {
            this.Notification.Add("You have to Stop!", true);
            return;
        }
        if (dt.fuelTanks.Length > 0)
        {
            this._vim.CameraScript.enabled = false;
            FuelTank ft = dt.fuelTanks[0];
            
            OverlayManager.Instance.DoCycle(() =>
            {
                this.UpdateWorldOrigin(null);
                VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);

                vp.State = this._vim.SerializeState();
                this._local.Save(this.GameData);
                this._gmh.BuyFuel.Show(ft.tankCapacity,
                                ft.currentFuel,
                                this._local.FuelPrice,
                                this._local.AdValue,
                                this._local.Ads.IsRewardedVideoReady(),
                                OnBuyFuelCallback,
                                OnAdsFuelCallback,
                                OnCancelFuelCallback);
            });
        }
    }
    
    /// <summary>
    /// The dialog passes the chosen fuel amount as an int, which goes to the server as a funds
    /// purchase.
    /// </summary>
    private void OnBuyFuelCallback(object args)
    {
        this._vim.CameraScript.enabled = true;
        this.BuyFuel(true, (int)args);
    }
    
    /// <summary>
    /// Fuel is requested without funds only after the rewarded video completes.
    /// </summary>
    private void OnAdsFuelCallback(object args)
    {
        this._vim.CameraScript.enabled = true;
        this._local.Ads.ShowRewardedVideo(
            () =>
            {
                this.BuyFuel(false, (int)args);                
            });
    }
    
    private void OnCancelFuelCallback()
    {
        this._vim.CameraScript.enabled = true;
    }

    /// <summary>
    /// The argument is the new cruise control state as a bool; blue marks it engaged and white
    /// disengaged.
    /// </summary>
    private void CruiseCallback(object arg)
    {
        bool e = (bool)arg;
        this._gmh.CruiseControl.defaultColor = (e) ? Color.blue : Color.white;
    }
    
    public void OnCruiseControl()
    {
        if (this._localVehicle == null)
        {
            return;
        }
        this._vim.SetCruiseControl(CruiseCallback);
    }

    /// <summary>
    /// Also reached from the out-of-fuel message. The world is re-centred before the state is
    /// saved. When the vehicle is not above layer 12 within 20 units, an empty state is saved
    /// instead, and the help dialog then offers paid, ad-based or cancelled assistance.
    /// </summary>
    public void OnHelp()
    {
        OverlayManager.Instance.DoCycle(() =>
        {
            this._gmh.QuitConfirm.SetActive(false);
            VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
            bool validPos = Physics.Raycast(this._vim.transform.position, -Vector3.up, 20.0f, (1 << 12));
            this.UpdateWorldOrigin(null); // before save
            if (validPos)
            {
                vp.State = this._vim.SerializeState();
            }
            else
            {
                // User might have quit with vehicle in the air, reset pos/rot
                vp.State = new Dictionary<string, object>();
            }
            this._local.Save(this.GameData);
            this._gmh.Help.Show(this._local.AdValue,
                          this._local.Ads.IsRewardedVideoReady(),
                          OnHelpPay,
                          OnHelpAd,
                          OnHelpCancel);
        });
    }

    private void OnHelpPay()
    {
        this._vim.CameraScript.enabled = true;
        Dictionary<string, object> postData = new Dictionary<string, object>();
        postData.Add("id", this._local.ActiveProfile.ID);
        postData.Add("token", this._local.Token);
        postData.Add("amount", this._local.AdValue);   
        this._api.SendRequest("/pay/", postData, OnHelpPayCompleted);
    }
    
    /// <summary>
    /// _checkFuel still true means help was not triggered by the empty-tank message, so the vehicle
    /// is also moved back onto a road entry. When false, the prompt has already fired, so the
    /// vehicle only gets 20 fuel and the check is re-armed. OnQuit_No closes any quit dialog and
    /// unpauses.
    /// </summary>
    private void OnHelpPayCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            this._local.Token = SSTools.GetDictString("token", r.Dict);
            OverlayManager.Instance.DoCycle(() =>
            {
                if (this._checkFuel)
                {
                    this.HelpResetVehicle();
                    this._vim.AddFuel(20.0f);
                }
                else
                {
                    this._vim.AddFuel(20.0f);
                    this._checkFuel = true;
                }
                this.OnQuit_No();
            },
            () =>
            {
                int funds = SSTools.GetDictInt("funds", r.Dict);
                this.UpdateFunds(funds - this._local.Funds);
            });
            
        }
        else if (r.Error == "errNoFunds")
        {
            this.Notification.Add("Not enough money!", true);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    private void OnHelpAd()
    {
        this._vim.CameraScript.enabled = true;
        this._local.Ads.ShowRewardedVideo(
            () =>
            {
                Dictionary<string, object> postData = new Dictionary<string, object>();
                postData.Add("id", this._local.ActiveProfile.ID);
                postData.Add("token", this._local.Token);
                postData.Add("consume", true);
                this._api.SendRequest("/ad/", postData, OnHelpAdCompleted);
            });
    }

    /// <summary>
    /// Same as the paid path, except that funds are untouched and the refuel-only branch re-centres
    /// the world first.
    /// </summary>
    private void OnHelpAdCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            this._local.Token = SSTools.GetDictString("token", r.Dict);
            OverlayManager.Instance.DoCycle(() =>
            {
                if (this._checkFuel)
                {
                    this.HelpResetVehicle();
                    this._vim.AddFuel(20.0f);
                }
                else
                {
                    this.UpdateWorldOrigin(null);
                    this._checkFuel = true;
                    this._vim.AddFuel(20.0f);
                }
                this.OnQuit_No();
            });
        }
        else
        {
            HandleResponseError(r);
        }
    }

    private void OnHelpCancel()
    {
        this._vim.CameraScript.enabled = true;
    }

    /// <summary>
    /// Prefers the current cell's traffic entry on the side the player came from and falls back to
    /// the first entry. It then follows the first destination of each waypoint tagged
    /// "NoTruckSpawn" until it reaches one without that tag, and places the vehicle there.
    /// </summary>
    private void HelpResetVehicle()
    {
        TrafficSystem ts = TrafficSystem.Instance();
        if (ts)
        {
            ts.Clear();
        }
        IWCell cell = IWPlayer.Instance.Cell;
        BetterList<IWRoadData> ein = new BetterList<IWRoadData>();
        BetterList<IWRoadData> eout = new BetterList<IWRoadData>();
        cell.GetAllTrafficEntries(ein, eout);
        IWRoadData rdata = null;
        foreach (IWRoadData rd in ein)
        {
            if (rd.direction == this._activeCellEntry)
            {
                rdata = rd;
                break;
            }
        }
        if (rdata == null)
        {
            rdata = ein[0];
        }
        TrafficWaypoint tw = rdata.waypoint;
        while (tw.tag == "NoTruckSpawn")
        {
            tw = tw.Destinations[0];
        }
        this.ResetVehiclePosition(tw.Transf);
    }

    /// <summary>
    /// A temporary object takes the target rotation. A layer-12 hit within 10 units places it 0.8
    /// above the ground; on a miss it keeps a new object's default position at the world origin.
    /// The vehicle copies its transform before it is destroyed.
    /// </summary>
    private void ResetVehiclePosition(Transform location)
    {
        GameObject go = new GameObject("helpspawnpoint");
        go.transform.rotation = location.rotation;
        Vector3 rayorigin = location.position;
        RaycastHit hit;
        if (Physics.Raycast(rayorigin, -Vector3.up, out hit, 10.0f, (1 << 12)))
        {
            go.transform.position = hit.point;
            go.transform.Translate(0.8f * Vector3.up);
        }
        
        this._vim.ResetVehiclePosition(go.transform);
        GameObject.DestroyImmediate(go);
    }

    /// <summary>
    /// The reward dialog passes the amount to add as an int. The vehicle and camera, frozen by
    /// OnFinishJob, are re-enabled.
    /// </summary>
    private void OnRewardOk(object arg)
    {
        this._vim.CameraScript.enabled = true;
        this._vim.enabled = true;

        this.UpdateFunds((int)arg);
    }

    /// <summary>
    /// consume=false claims the video bonus for the reward instead of spending credit. When no
    /// video is ready, the dialog's ad status is refreshed with a false flag.
    /// </summary>
    private void OnRewardBonus()
    {
        if (this._local.Ads.IsRewardedVideoReady())
        {
            this._local.Ads.ShowRewardedVideo(
                () =>
                {
                    Dictionary<string, object> postData = new Dictionary<string, object>();
                    postData.Add("id", this._local.ActiveProfile.ID);
                    postData.Add("token", this._local.Token);
                    postData.Add("consume", false);
                    this._api.SendRequest("/ad/", postData, OnRewardAdCompleted);
                });
        }
        else
        {
           this._gmh.Reward.UpdateAdStatus(this._local.Ads.IsRewardedVideoReady(), this._local.AdValue, false);
        }
    }
    
    /// <summary>
    /// The new token is stored and the reward dialog is told the bonus succeeded.
    /// </summary>
    private void OnRewardAdCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            this._local.Token = SSTools.GetDictString("token", r.Dict);
            this._gmh.Reward.UpdateAdStatus(this._local.Ads.IsRewardedVideoReady(), this._local.AdValue, true);
        }
        else
        {
            HandleResponseError(r);
        }
    }

	/// <summary>
	/// The vehicle returns its wiper mode: 2 colours the pressed button blue, 1 green, anything
	/// else white. UIButton.current is the button that raised the click.
	/// </summary>
	public void OnWipersButton()
	{
        if (!this._vim)
        {
            return;
        }
        int result = this._vim.OnWipers();
        UIButton ub = UIButton.current;
		if (result == 2)
		{
            ub.defaultColor = Color.blue;
		}
        else if (result == 1)
        {
            ub.defaultColor = Color.green;
        }
        else
        {
            ub.defaultColor = Color.white;
        }
	}

    /// <summary>
    /// Toggles rain in the climate system, which reports back through OnRainStateChanged; it does
    /// nothing before the vehicle exists.
    /// </summary>
    public void OnStartRain()
    {
        if (!this._vim)
        {
            return;
        }
        IWClimate.Instance.SwitchRain();
    }

    /// <summary>
    /// The argument is object[] { state, pause flag }. Rain on starts the vehicle's rain effects,
    /// then a false flag pauses them and a true flag resumes them; rain off stops them.
    /// </summary>
    private void OnRainStateChanged(object arg)
    {
        object[] args = (object[])arg;
        bool state = (bool)args[0];
        bool pause = (bool)args[1];
        if (state == true) 
        {
            this._vim.StartRain(true);
            if (!pause)
            {
                this._vim.PauseRain();
            }
            else
            {
                this._vim.ResumeRain();
            }
        }
        else
        {
            this._vim.StartRain(false);
        }
    }

    /// <summary>
    /// Drops the attached cargo without delivering it. In a cargo cell with a centre, parking is
    /// removed and light trucks reactivate the pickup. OnQuit_No closes the quit dialog this button
    /// lives in and unpauses the game.
    /// </summary>
    public void OnDitchCargo()
    {
        if (this._vim && this._vim.Cargo)
        {
            this._job = null;
            CargoBase cb = this._vim.DetachCargo();
            this._iw.HideDirectionArrows();
            IWCargoCell cell = IWPlayer.Instance.Cell as IWCargoCell;
            if (cell)
            {
                cell.ResetDirectionArrows();
                IWCargoCenter cc = null;
                foreach (IWAsset a in cell.Assets)
                {
                    cc = a as IWCargoCenter;
                    if (cc != null)
                    {
                        break;
                    }
                }
                if (cc)
                {
                    LightTruck lighttruck = this._vim as LightTruck;
                    if (lighttruck != null)
                    {
                        cc.ActivatePickup(true);
                    }
                    cc.RemoveParking();
                }
            }
            // The cargo inside the trailer goes back to its "c|id" pool and the trailer to the
            // pool it was taken from.
            GameObject lcargo = cb.DetachCargo();
            cb.Job = null;
            if (lcargo != null)
            {
                Tag ct = lcargo.GetComponent<Tag>();
                this.ReleaseCacheObject("c|" + ct.IntValue.ToString(),
                                        lcargo);
            }
            this.ReleaseCacheObject(cb.GetCacheKey(), 
                                    cb.gameObject);
            cb.Reset();
            this._job = null;
            this._gmh.RouteDistance.gameObject.SetActive(false);
            this._gmh.Trailer.gameObject.SetActive(false);
            OnQuit_No();
        }
    }

    /// <summary>
    /// GetTrailerPrefab receives tidx by reference and may change it, and the value after the call
    /// builds the pool key, for example "t|3|1". The cargo model's Tag stores the cargo ID so
    /// OnDitchCargo can return it to the matching "c|" pool. Returns null when no prefab exists.
    /// </summary>
    public GameObject SpawnTrailer(Job j, Vector3 pos, Vector3 rot, int tidx = -1)
    {
        GameObject prefab = this.GameData.GetTrailerPrefab((TrailerType)j.TrailerType, ref tidx);
        if (prefab)
        {
            string key = "t|" + j.TrailerType.ToString() + "|" + tidx.ToString();
            GameObject gos = this.CreateCacheObject(key,
                                                    prefab,
                                                    pos,
                                                    Quaternion.Euler(rot));
            Trailer trailer = gos.GetComponent<Trailer>();
            trailer.PrefabIdx = tidx;
            CargoProperties cp = this.GameData.GetCargo(j.CargoID);
            if (cp != null)
            {
                if (cp.Prefab)
                {
                    GameObject goc = this.CreateCacheObject("c|" + j.CargoID.ToString(),
                                                            cp.Prefab,
                                                            Vector3.zero,
                                                            Quaternion.identity);
                    goc.GetComponent<Tag>().IntValue = cp.ID;
                    trailer.AttachCargo(goc);
                }
                if (cp.TrailerMaterial != null)
                {
                    // sharedMaterials is read into an array, one slot is replaced and the array is
                    // assigned back, because editing the returned array alone would not change the
                    // renderer.
                    Material[] sharedms = trailer.Renderer.sharedMaterials;
                    sharedms[cp.TrailerMaterialSlot] = cp.TrailerMaterial;
                    trailer.Renderer.sharedMaterials = sharedms;
                }
            }
            trailer.Job = j;
            return gos;
        }
        return null;
    }
    
    /// <summary>
    /// A TrailerType of 0 uses the generic light cargo prefab from pool "t|-1"; other types use the
    /// trailer pool keyed like SpawnTrailer. The spawned object must carry a LightCargo component,
    /// and any LTTrailer it has receives the job, the prefab index and the cargo's material.
    /// </summary>
    public GameObject SpawnLightCargo(Job j, Vector3 pos, Vector3 rot, int tidx = -1)
    {
        GameObject gos = null;
        CargoProperties cp = this.GameData.GetCargo(j.CargoID);
        if (j.TrailerType != 0)
        {
            GameObject tp = this.GameData.GetTrailerPrefab((TrailerType)j.TrailerType, ref tidx);
            string tkey = "t|" + j.TrailerType.ToString() + "|" + tidx.ToString();
            gos = this.CreateCacheObject(tkey,
                                         tp,
                                         pos,
                                         Quaternion.Euler(rot));
        }
        else
        {
            gos = this.CreateCacheObject("t|-1",
                                         this.LightCargoPrefab,
                                         pos,
                                         Quaternion.Euler(rot));
        }
        LightCargo lc = gos.GetComponent<LightCargo>();
        lc.Job = j;
        if (lc.Trailer != null)
        {
            LTTrailer lt = lc.Trailer as LTTrailer;
            lt.Job = j;
            lt.PrefabIdx = tidx;
            if ((lt.Renderer != null) && (cp != null) && (cp.TrailerMaterial != null))
            {
                Material[] sharedmts = lt.Renderer.sharedMaterials;
                sharedmts[cp.TrailerMaterialSlot] = cp.TrailerMaterial;
                lt.Renderer.sharedMaterials = sharedmts;
            }
        }
        if (cp != null)
        {
            if (cp.TrailerMaterial != null)
            {
                Material[] sharedms = lc.CargoRenderer.sharedMaterials;
                sharedms[lc.MaterialSlot] = cp.TrailerMaterial;
                lc.CargoRenderer.sharedMaterials = sharedms;
            }
        }
        return gos;
    }

    /// <summary>
    /// Only the pause transition is handled, and not while an ad is on screen: the quit dialog
    /// pauses the game and the vehicle is saved as in StartLevelLoad, without fuel or mileage. The
    /// ads component is told of every pause, even while an ad is visible.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (!this._local.Ads.IsAdVisible())
            {
                this.OnExitButton();
                if (this._vim)
                {
                    VehicleProperties vp = this.GameData.GetVehicle(this._local.VehicleID);
                    RaycastHit hit;
                    if (Physics.Raycast(this._vim.transform.position, -Vector3.up, out hit, 20.0f, (1 << 12)))
                    {
                        IWCell cell = hit.collider.GetComponentInParent<IWCell>();
                        UpdateWorldOrigin(cell);
                        vp.State = this._vim.SerializeState();
                        if ((cell != null)
                            && !String.IsNullOrEmpty(vp.SpawnCell)
                            && !vp.SpawnCell.StartsWith(cell.GetKey()))
                        {
                            vp.SpawnCell = cell.GetKey();
                        }
                    }
                    else
                    {
                        vp.State = new Dictionary<string, object>();
                    }
                    vp.SetClimate(IWClimate.Instance.Snow, IWClimate.Instance.Outside);
                    vp.WorldMap = _iw.MapName;
                    this._local.Save(this.GameData);
                    this._local.ServerSaved = false;
                }
            }
            this._local.Ads.OnPause(pauseStatus);
        }
    }
}
