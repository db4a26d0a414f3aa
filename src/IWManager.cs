using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSONSS;

/// <summary>
/// The world: reads a map of cells keyed "x_y" (x east, y north), places the cells around the
/// player on a grid CellSize apart relative to an origin cell and releases the far ones, reports
/// the player's cell changes, and finds and follows routes over cells joined by matching exits.
/// </summary>
public class IWManager : MonoBehaviour
{
    public delegate bool AssetFilter(object arg);

    /// <summary>
    /// One cell of a route with the side it is entered by and the side it is left by (IWNone at
    /// the start when unknown, and at the target).
    /// </summary>
    public class IWRouteStep
    {
        public string key;
        public int x;
        public int y;
        public IWDirection entry;
        public IWDirection exit;
    }

    /// <summary>
    /// A route to the target cell key; pathidx is the step of the player's cell. The target
    /// destination is of type, entered by one of the sides in entries.
    /// </summary>
    public class IWRouteData
    {
        public List<IWRouteStep> path;
        public int pathidx;
        public string key;
        public IWDestinationType type;
        public IWDirection entries;
    }

    private const IWDirection AllSides = IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast;

    public GameObject[] CellPrefabs;
    public GameObject[] AssetPrefabs;
    public float CellSize = 100f;
    public int LoadRadius = 1;
    public string SavePath = "Assets/Maps/World.json";
    // No asset has a low-quality variant in this project; the value is kept for them.
    public int AssetQuality;

    public SSTools.CallbackArg OnPathUpdated;
    public SSTools.CallbackArg OnTargetReached;
    public SSTools.CallbackArg OnCellChanged;
    public SSTools.CallbackArg OnNextTarget;

    private static IWManager _instance;
    private Dictionary<string, IWCellData> _cells = new Dictionary<string, IWCellData>();
    private List<IWCellData> _loaded = new List<IWCellData>();
    private string _mapName;
    private string _cellKey;
    private int _ox;
    private int _oy;
    private bool _ready;
    private Transform _spawnPoint;
    private TrafficWaypoint _spawnWaypoint;
    private IWPlayer _player;
    private List<IWRouteData> _routes = new List<IWRouteData>();
    private int _target;

    public static IWManager Instance
    {
        get { return _instance; }
    }

    public string MapName
    {
        get { return _mapName; }
    }

    /// <summary>
    /// Key of the player's cell as last reported; null makes the next frame report it again.
    /// </summary>
    public string SpawnCell
    {
        get { return _cellKey; }
        set { _cellKey = value; }
    }

    public Transform SpawnPoint
    {
        get { return _spawnPoint; }
    }

    public Dictionary<string, IWCellData> Cells
    {
        get { return _cells; }
    }

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Replaces the world by the map file at path (relative to the app folder unless rooted).
    /// </summary>
    public void LoadWorld(string path)
    {
        ClearWorld();
        _mapName = Path.GetFileName(path);
        string file = Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path);
        if (!File.Exists(file))
        {
            Debug.Log("IWManager: no map " + file);
            return;
        }
        Dictionary<string, object> map = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> e in map)
        {
            IWCellData cd = new IWCellData(0, null);
            cd.Data = e.Value as System.Collections.IDictionary;
            _cells[e.Key] = cd;
        }
        // The map is read at once, so the world is ready for the spawn.
        _ready = true;
    }

    public void ClearWorld()
    {
        foreach (IWCellData cd in _loaded)
        {
            Release(cd);
        }
        _loaded.Clear();
        _cells.Clear();
        _routes.Clear();
        _ready = false;
        _spawnPoint = null;
        _spawnWaypoint = null;
    }

    public bool IsReady()
    {
        return _ready;
    }

    /// <summary>
    /// Makes the cell the world origin, places the cells around it and sets SpawnPoint to the
    /// first traffic entry of the entry side (any side for IWNone), or to the cell. An unknown
    /// key starts at the map's first cell.
    /// </summary>
    public void InitializeSpawn(string cell, IWDirection entry)
    {
        if (cell == null || !_cells.ContainsKey(cell))
        {
            cell = null;
            foreach (string k in _cells.Keys)
            {
                cell = k;
                break;
            }
        }
        int x, y;
        _spawnWaypoint = null;
        _spawnPoint = transform;
        if (ParseKey(cell, out x, out y))
        {
            SetWorldOrigin(x, y);
            Stream(x, y);
            IWCell c = _cells[cell].cell;
            if (c != null)
            {
                TrafficWaypoint[] wps = c.GetEntries(entry);
                for (int s = 1; wps.Length == 0 && entry == IWDirection.IWNone && s <= 8; s <<= 1)
                {
                    wps = c.GetEntries((IWDirection)s);
                }
                _spawnWaypoint = (wps.Length > 0) ? wps[0] : null;
                _spawnPoint = (_spawnWaypoint != null) ? _spawnWaypoint.Transf : c.transform;
            }
        }
        _ready = true;
    }

    /// <summary>
    /// Starts following the player: its cell is the one under it, its waypoint the spawn waypoint
    /// unless it has one. The cell is reported on the next frame if it differs from SpawnCell.
    /// </summary>
    public void InitializePlayer(IWPlayer player)
    {
        _player = player;
        IWCellData cd;
        string key = KeyAt(player.transform.position);
        if (_cells.TryGetValue(key, out cd) && cd.cell != null)
        {
            player.Cell = cd.cell;
        }
        else if (_spawnPoint != null)
        {
            player.Cell = _spawnPoint.GetComponentInParent<IWCell>();
        }
        if (player.Waypoint == null)
        {
            player.Waypoint = _spawnWaypoint;
        }
    }

    void Update()
    {
        if (!_ready || !_player)
        {
            return;
        }
        string key = KeyAt(_player.transform.position);
        if (key == _cellKey || !_cells.ContainsKey(key))
        {
            return;
        }
        int x, y, px, py;
        ParseKey(key, out x, out y);
        IWDirection side = IWDirection.IWNone;
        if (ParseKey(_cellKey, out px, out py))
        {
            // The side of the new cell facing the old one.
            if (x != px)
            {
                side = (x > px) ? IWDirection.IWWest : IWDirection.IWEast;
            }
            else
            {
                side = (y > py) ? IWDirection.IWSouth : IWDirection.IWNorth;
            }
        }
        _cellKey = key;
        Stream(x, y);
        IWCell cell = _cells[key].cell;
        if (cell == null)
        {
            return;
        }
        TrafficWaypoint wp = _player.Waypoint;
        if (cell.GetEntrySide(wp) == IWDirection.IWNone)
        {
            wp = Nearest(cell.GetEntries(side), _player.transform.position);
        }
        if (side == IWDirection.IWNone)
        {
            side = cell.GetEntrySide(wp);
        }
        if (wp != null)
        {
            _player.Waypoint = wp;
        }
        _player.Cell = cell;
        AdvanceRoute(cell, side);
        if (OnCellChanged != null)
        {
            OnCellChanged(new object[] { cell, wp });
        }
    }

    /// <summary>
    /// Moves the placed cells so that cell x, y is at zero; returns the shift.
    /// </summary>
    public Vector3 SetWorldOrigin(int x, int y)
    {
        Vector3 shift = new Vector3((_ox - x) * CellSize, 0f, (_oy - y) * CellSize);
        _ox = x;
        _oy = y;
        if (shift != Vector3.zero)
        {
            foreach (IWCellData cd in _loaded)
            {
                cd.cell.transform.position += shift;
            }
        }
        return shift;
    }

    /// <summary>
    /// Up to count routes from cell to the nearest cells holding a destination of the type whose
    /// asset data passes the filter, nearest first; start is the waypoint the player entered by.
    /// </summary>
    public IWRouteData[] FindDestinationRoute(IWCell cell, TrafficWaypoint start, IWDestinationType type, int count, AssetFilter filter)
    {
        if (cell == null)
        {
            return new IWRouteData[0];
        }
        IWRouteData[] routes = Search(cell, cell.GetEntrySide(start), count, (k, e) => IsDestination(k, type, filter));
        foreach (IWRouteData rd in routes)
        {
            rd.type = type;
            rd.entries = AllSides;
        }
        return routes;
    }

    /// <summary>
    /// Routes from the cell to cell x, y entered by one of the sides in entries and follows that
    /// route; null when there is none.
    /// </summary>
    public IWRouteData SetRouteTarget(int x, int y, IWDirection entries, IWDestinationType type, IWCell from)
    {
        if (from == null)
        {
            return null;
        }
        string key = x + "_" + y;
        IWRouteData[] routes = Search(from, from.GetEntrySide(_player ? _player.Waypoint : null), 1, (k, e) => (k == key) && (e == IWDirection.IWNone || (entries & e) != 0));
        if (routes.Length == 0)
        {
            return null;
        }
        routes[0].type = type;
        routes[0].entries = entries;
        SetRoute(routes[0]);
        return routes[0];
    }

    /// <summary>
    /// Takes target targetIdx of the route list, routes to it from the player's cell and reports
    /// it; an index past the list clears the route.
    /// </summary>
    public void SetRouteTarget(int targetIdx)
    {
        if (targetIdx < 0 || targetIdx >= _routes.Count)
        {
            ClearRoute();
            return;
        }
        _target = targetIdx;
        IWRouteData rd = _routes[targetIdx];
        IWCell cell = _player ? _player.Cell : null;
        if (cell != null)
        {
            Reroute(rd, cell, cell.GetEntrySide(_player.Waypoint));
        }
        IWCellData cd;
        IWDestination dest = (_cells.TryGetValue(rd.key, out cd) && cd.cell != null) ? FindDestination(cd.cell, rd.type) : null;
        if (dest != null && OnNextTarget != null)
        {
            OnNextTarget(new object[] { dest, rd });
        }
        if (OnPathUpdated != null)
        {
            OnPathUpdated(rd);
        }
    }

    public void SetRoute(IWRouteData rd)
    {
        _routes.Clear();
        _target = 0;
        if (rd != null)
        {
            rd.pathidx = 0;
            _routes.Add(rd);
        }
    }

    public void ClearRoute()
    {
        _routes.Clear();
        _target = 0;
    }

    /// <summary>
    /// Hides the route arrows of all placed cells.
    /// </summary>
    public void HideDirectionArrows()
    {
        foreach (IWCellData cd in _loaded)
        {
            cd.cell.HideDirectionArrow();
            IWCargoCell cc = cd.cell as IWCargoCell;
            IWFuelStationCell fc = cd.cell as IWFuelStationCell;
            if (cc) cc.ResetDirectionArrows();
            if (fc) fc.ResetDirectionArrows();
        }
    }

    /// <summary>
    /// Moves the route on to the player's new cell (routing again from it when it left the
    /// route): the target cell reports the target reached, any other cell shows its exit arrow.
    /// </summary>
    private void AdvanceRoute(IWCell cell, IWDirection entry)
    {
        if (_routes.Count == 0)
        {
            return;
        }
        IWRouteData rd = _routes[_target];
        string key = cell.GetKey();
        int i = rd.path.FindIndex(rd.pathidx, s => s.key == key);
        if (i < 0)
        {
            if (!Reroute(rd, cell, entry))
            {
                return;
            }
            i = 0;
        }
        rd.pathidx = i;
        HideDirectionArrows();
        if (i == rd.path.Count - 1)
        {
            IWDestination dest = FindDestination(cell, rd.type);
            if (dest == null)
            {
                // Past the last step no cells are left: the path update hides the distance.
                rd.pathidx = rd.path.Count;
                if (OnPathUpdated != null)
                {
                    OnPathUpdated(rd);
                }
                ClearRoute();
            }
            else if (OnTargetReached != null)
            {
                OnTargetReached(new object[] { dest, rd, _target, _routes.Count });
            }
            return;
        }
        IWRouteStep st = rd.path[i];
        IWCargoCell cc = cell as IWCargoCell;
        IWFuelStationCell fc = cell as IWFuelStationCell;
        if (cc) cc.ShowCargoExitDirection(st.exit);
        else if (fc) fc.ShowFuelExitDirection(st.exit);
        else cell.ShowDirectionArrow(st.entry, st.exit);
        if (OnPathUpdated != null)
        {
            OnPathUpdated(rd);
        }
    }

    private bool Reroute(IWRouteData rd, IWCell cell, IWDirection entry)
    {
        IWRouteData[] r = Search(cell, entry, 1, (k, e) => (k == rd.key) && (e == IWDirection.IWNone || (rd.entries & e) != 0));
        if (r.Length == 0)
        {
            return false;
        }
        rd.path = r[0].path;
        rd.pathidx = 0;
        return true;
    }

    /// <summary>
    /// Breadth-first search over (cell, entry side) from the cell entered by entry: a cell is left
    /// by any exit but the one it was entered by (unless it is its only exit, or a depot or fuel
    /// station, whose yard the truck turns in) into the neighbour that has the facing exit.
    /// Returns up to count routes to distinct cells passing isTarget.
    /// </summary>
    private IWRouteData[] Search(IWCell from, IWDirection entry, int count, Func<string, IWDirection, bool> isTarget)
    {
        List<IWRouteData> found = new List<IWRouteData>();
        HashSet<string> targets = new HashSet<string>();
        Dictionary<(string, IWDirection), (string, IWDirection)> parent = new Dictionary<(string, IWDirection), (string, IWDirection)>();
        Queue<(string, IWDirection)> queue = new Queue<(string, IWDirection)>();
        (string, IWDirection) start = (from.GetKey(), entry);
        parent[start] = start;
        queue.Enqueue(start);
        while (queue.Count > 0 && found.Count < count)
        {
            (string, IWDirection) cur = queue.Dequeue();
            if (!targets.Contains(cur.Item1) && isTarget(cur.Item1, cur.Item2))
            {
                targets.Add(cur.Item1);
                found.Add(MakeRoute(parent, cur));
            }
            IWCell c = PrefabCell(cur.Item1);
            int x, y;
            ParseKey(cur.Item1, out x, out y);
            for (int s = 1; s <= 8; s <<= 1)
            {
                IWDirection d = (IWDirection)s;
                if (c == null || !c.IsExit(d) || (d == cur.Item2 && c.Exits != d && !(c is IWCargoCell) && !(c is IWFuelStationCell)))
                {
                    continue;
                }
                string n = (x + ((d == IWDirection.IWEast) ? 1 : (d == IWDirection.IWWest) ? -1 : 0)) + "_"
                         + (y + ((d == IWDirection.IWNorth) ? 1 : (d == IWDirection.IWSouth) ? -1 : 0));
                (string, IWDirection) next = (n, Opposite(d));
                IWCell nc = PrefabCell(n);
                if (nc != null && nc.IsExit(next.Item2) && !parent.ContainsKey(next))
                {
                    parent[next] = cur;
                    queue.Enqueue(next);
                }
            }
        }
        return found.ToArray();
    }

    private IWRouteData MakeRoute(Dictionary<(string, IWDirection), (string, IWDirection)> parent, (string, IWDirection) target)
    {
        List<(string, IWDirection)> states = new List<(string, IWDirection)>();
        for ((string, IWDirection) s = target; ; s = parent[s])
        {
            states.Insert(0, s);
            if (parent[s].Equals(s))
            {
                break;
            }
        }
        IWRouteData rd = new IWRouteData();
        rd.key = target.Item1;
        rd.path = new List<IWRouteStep>();
        for (int i = 0; i < states.Count; i++)
        {
            IWRouteStep st = new IWRouteStep();
            st.key = states[i].Item1;
            ParseKey(st.key, out st.x, out st.y);
            st.entry = states[i].Item2;
            st.exit = (i + 1 < states.Count) ? Opposite(states[i + 1].Item2) : IWDirection.IWNone;
            rd.path.Add(st);
        }
        return rd;
    }

    /// <summary>
    /// A cell holds a destination of the type when its prefab or one of its destination assets
    /// (IWCellData.destassets, indexes into its asset list, when given) carries one; the filter
    /// must pass one of those assets' data.
    /// </summary>
    private bool IsDestination(string key, IWDestinationType type, AssetFilter filter)
    {
        IWCellData cd = _cells[key];
        bool inCell = HasDestination(PrefabOf(CellPrefabs, cd.prefabid), type);
        if (inCell && filter == null)
        {
            return true;
        }
        for (int i = 0; i < cd.assets.size; i++)
        {
            if (cd.destinations && cd.destassets != null && !ListHas(cd.destassets, i))
            {
                continue;
            }
            IWAssetData ad = cd.assets[i];
            if ((inCell || HasDestination(PrefabOf(AssetPrefabs, ad.prefab), type)) && (filter == null || filter(ad)))
            {
                return true;
            }
        }
        return false;
    }

    private static bool ListHas(BetterList<int> list, int v)
    {
        for (int i = 0; i < list.size; i++)
        {
            if (list[i] == v) return true;
        }
        return false;
    }

    private static bool HasDestination(GameObject go, IWDestinationType type)
    {
        if (go == null)
        {
            return false;
        }
        foreach (IWDestination d in go.GetComponentsInChildren<IWDestination>(true))
        {
            if (d.Type == type) return true;
        }
        return false;
    }

    private static IWDestination FindDestination(IWCell cell, IWDestinationType type)
    {
        foreach (IWDestination d in cell.GetComponentsInChildren<IWDestination>(true))
        {
            if (d.Type == type)
            {
                if (d.Asset == null)
                {
                    d.Asset = d.GetComponentInParent<IWAsset>();
                }
                return d;
            }
        }
        return null;
    }

    private static GameObject PrefabOf(GameObject[] prefabs, int idx)
    {
        return (prefabs != null && idx >= 0 && idx < prefabs.Length) ? prefabs[idx] : null;
    }

    private IWCell PrefabCell(string key)
    {
        IWCellData cd;
        GameObject p = _cells.TryGetValue(key, out cd) ? PrefabOf(CellPrefabs, cd.prefabid) : null;
        return (p != null) ? p.GetComponent<IWCell>() : null;
    }

    /// <summary>
    /// Places the map cells within LoadRadius of x, y and releases the others.
    /// </summary>
    private void Stream(int x, int y)
    {
        for (int i = _loaded.Count - 1; i >= 0; i--)
        {
            IWCell c = _loaded[i].cell;
            if (Mathf.Abs(c.X - x) > LoadRadius || Mathf.Abs(c.Y - y) > LoadRadius)
            {
                Release(_loaded[i]);
                _loaded.RemoveAt(i);
            }
        }
        for (int i = x - LoadRadius; i <= x + LoadRadius; i++)
        {
            for (int j = y - LoadRadius; j <= y + LoadRadius; j++)
            {
                IWCellData cd;
                if (_cells.TryGetValue(i + "_" + j, out cd) && cd.cell == null)
                {
                    Place(cd, i, j);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the cell prefab and its assets (as children at their local place), then
    /// hands each asset its custom data.
    /// </summary>
    private void Place(IWCellData cd, int x, int y)
    {
        GameObject prefab = PrefabOf(CellPrefabs, cd.prefabid);
        if (prefab == null)
        {
            return;
        }
        GameObject go = Instantiate(prefab, transform);
        go.name = x + "_" + y;
        IWCell cell = go.GetComponent<IWCell>();
        cell.Place(x, y, new Vector3((x - _ox) * CellSize, cd.altitude, (y - _oy) * CellSize));
        cd.cell = cell;
        _loaded.Add(cd);
        foreach (IWAssetData ad in cd.assets)
        {
            GameObject ap = PrefabOf(AssetPrefabs, ad.prefab);
            if (ap == null)
            {
                continue;
            }
            GameObject a = Instantiate(ap, cell.transform);
            a.transform.localPosition = ad.position;
            a.transform.localRotation = Quaternion.Euler(0f, ad.rotation, 0f);
            IWAsset asset = a.GetComponent<IWAsset>();
            if (asset != null)
            {
                asset.DeSerializeCustom(ad.custom);
            }
        }
    }

    private void Release(IWCellData cd)
    {
        if (cd.cell != null)
        {
            TrafficSystem ts = TrafficSystem.Instance();
            if (ts)
            {
                ts.ReleaseCell(cd.cell.transform);
            }
            cd.cell.gameObject.SetActive(false);
            Destroy(cd.cell.gameObject);
        }
        cd.cell = null;
    }

    private string KeyAt(Vector3 p)
    {
        return (_ox + Mathf.FloorToInt(p.x / CellSize + 0.5f)) + "_" + (_oy + Mathf.FloorToInt(p.z / CellSize + 0.5f));
    }

    private static bool ParseKey(string key, out int x, out int y)
    {
        x = 0;
        y = 0;
        int sep = (key != null) ? key.IndexOf('_') : -1;
        return sep > 0 && int.TryParse(key.Substring(0, sep), out x) && int.TryParse(key.Substring(sep + 1), out y);
    }

    private static IWDirection Opposite(IWDirection d)
    {
        if (d == IWDirection.IWNorth) return IWDirection.IWSouth;
        if (d == IWDirection.IWSouth) return IWDirection.IWNorth;
        if (d == IWDirection.IWWest) return IWDirection.IWEast;
        if (d == IWDirection.IWEast) return IWDirection.IWWest;
        return IWDirection.IWNone;
    }

    private static TrafficWaypoint Nearest(TrafficWaypoint[] wps, Vector3 p)
    {
        TrafficWaypoint best = null;
        foreach (TrafficWaypoint wp in wps)
        {
            if (best == null || (wp.Transf.position - p).sqrMagnitude < (best.Transf.position - p).sqrMagnitude)
            {
                best = wp;
            }
        }
        return best;
    }
}
