// Stand-in for the Unity engine's player loop. Runtime is a stand-in-only entry point for the host
// example and the tests: register scene builders, load scenes, run frames, reset the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Object> _toDestroy = new List<Object>();
        static readonly List<(string scene, bool additive, bool unload)> _sceneOps = new List<(string, bool, bool)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<string> _loadedScenes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static GameObject _assetRoot;
        static int _building;
        static float _fixedAccumulator;

        /// <summary>Game time per frame, before Time.timeScale (default 1/60 s).</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Exceptions thrown by scripts during messages; each is also logged.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static string ActiveScene { get; private set; }
        public static IEnumerable<string> LoadedScenes => _loadedScenes;
        internal static string SceneForNewObjects => _currentBuild ?? ActiveScene;
        static string _currentBuild;

        /// <summary>Inactive, persistent root under which prefabs live: never updated nor found.</summary>
        public static GameObject AssetRoot
        {
            get
            {
                if (_assetRoot == null)
                {
                    _assetRoot = new GameObject("__assets__");
                    _assetRoot._scene = DontDestroyScene;
                    _assetRoot._activeSelf = false;
                }
                return _assetRoot;
            }
        }

        /// <summary>Creates an empty prefab (an asset GameObject) to fill and instantiate later.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(AssetRoot.transform, false);
            return go;
        }

        public static void RegisterScene(string name, Action build) => _builders[name] = build;

        /// <summary>Loads a scene at once, outside a frame (the start of the player).</summary>
        public static void LoadScene(string name)
        {
            DoSceneOp(name, false, false);
            ProcessDestroys();
        }

        internal static void QueueSceneOp(string name, bool additive, bool unload) => _sceneOps.Add((name, additive, unload));

        static void DoSceneOp(string name, bool additive, bool unload)
        {
            if (unload)
            {
                foreach (GameObject go in Roots().Where(g => string.Equals(g._scene, name, StringComparison.OrdinalIgnoreCase)).ToList()) Destroy(go, true);
                _loadedScenes.Remove(name);
                return;
            }
            if (!_builders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in Roots().Where(g => g._scene != DontDestroyScene).ToList()) Destroy(go, true);
                _loadedScenes.Clear();
                ActiveScene = name;
            }
            _loadedScenes.Add(name);
            var before = new HashSet<GameObject>(_objects);
            _building++;
            _currentBuild = name;
            try { build(); }
            finally { _building--; _currentBuild = null; }
            foreach (GameObject go in _objects.Where(g => !before.Contains(g) && g.transform.parent == null).ToList()) Refresh(go);
        }

        static IEnumerable<GameObject> Roots() => _objects.Where(g => !g._destroyed && g.transform.parent == null && g != _assetRoot);

        internal static IEnumerable<GameObject> LiveObjects() => _objects.Where(g => g.IsLive).ToList();

        internal static void Register(GameObject go) => _objects.Add(go);

        public static string PathOf(GameObject go)
        {
            string p = go.name;
            for (Transform t = go.transform.parent; t != null && t.gameObject != _assetRoot; t = t.parent) p = t.name + "/" + p;
            return p;
        }

        /// <summary>Finds a scene object by its full path of names ("Root/Child/Leaf").</summary>
        public static GameObject FindByPath(string path, bool includeInactive = false) =>
            _objects.FirstOrDefault(g => !g._destroyed && !g.IsAsset && (includeInactive || g.activeInHierarchy) && PathOf(g) == path);

        /// <summary>All scene objects (not prefabs), active or not.</summary>
        public static IEnumerable<GameObject> SceneObjects(bool includeInactive = false) =>
            _objects.Where(g => !g._destroyed && !g.IsAsset && (includeInactive || g.activeInHierarchy)).ToList();

        // ---------------------------------------------------------------- messages

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                if (m != null) break;
            }
            _methods[(type, name)] = m;
            return m;
        }

        internal static bool Invoke(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException);
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        /// <summary>Delivers Awake, OnEnable and OnDisable after an activation change under go.</summary>
        internal static void Refresh(GameObject go, Component only = null)
        {
            if (_building > 0 || go._destroyed) return;
            foreach (GameObject g in only != null ? new[] { go } : go.transform.Walk().ToArray())
            {
                bool live = g.IsLive;
                foreach (Component c in only != null ? new[] { only } : g._components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || c._destroyed) continue;
                    if (live && !mb._awoken)
                    {
                        mb._awoken = true;
                        Invoke(mb, "Awake");
                        live = g.IsLive;
                    }
                    bool on = live && mb.enabled && !mb._destroyed;
                    if (on && !mb._enabledNotified)
                    {
                        mb._enabledNotified = true;
                        if (!mb._started && !_pendingStart.Contains(mb)) _pendingStart.Add(mb);
                        Invoke(mb, "OnEnable");
                    }
                    else if (!on && mb._enabledNotified)
                    {
                        mb._enabledNotified = false;
                        Invoke(mb, "OnDisable");
                    }
                }
            }
        }

        // ---------------------------------------------------------------- instantiate and destroy

        internal static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            _building++;
            GameObject copy;
            try
            {
                copy = CloneTree(src, null, map);
                copy.name = src.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) Serializer.CopyFields(c, pair.Value, map);
                Transform t = copy.transform;
                if (parent != null) t.SetParent(parent, false);
                if (pos.HasValue) t.position = pos.Value;
                if (rot.HasValue) t.rotation = rot.Value;
            }
            finally { _building--; }
            Refresh(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go._activeSelf = src._activeSelf;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            if (parent != null) { t.SetParent(parent, false); }
            t._localPosition = st._localPosition;
            t._localRotation = st._localRotation;
            t._localScale = st._localScale;
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in st._children) CloneTree(child.gameObject, t, map);
            return go;
        }

        internal static void Destroy(Object o, bool immediate)
        {
            if (Object.IsNull(o)) return;
            if (!immediate) { if (!_toDestroy.Contains(o)) _toDestroy.Add(o); return; }
            if (o is GameObject go)
            {
                foreach (Transform c in go.transform._children.ToArray()) Destroy(c.gameObject, true);
                foreach (Component c in go._components.ToArray()) DestroyComponent(c);
                go.transform.parent?._children.Remove(go.transform);
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (o is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else o._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb._enabledNotified) { mb._enabledNotified = false; Invoke(mb, "OnDisable"); }
                if (mb._awoken) Invoke(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            c._destroyed = true;
            _pendingStart.Remove(c as MonoBehaviour);
        }

        static void ProcessDestroys()
        {
            while (_toDestroy.Count > 0)
            {
                Object o = _toDestroy[0];
                _toDestroy.RemoveAt(0);
                Destroy(o, true);
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // The coroutine starts even when the owner's GameObject is inactive, and its first
            // step runs at once; Unity logs an error for an inactive GameObject and does not start
            // it.
            var co = new Coroutine { _owner = owner };
            co._stack.Push(routine);
            Step(co);
            if (!co._done) _coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines) if (c._owner == owner) c._stopped = true;
        }

        static void Step(Coroutine co)
        {
            while (co._stack.Count > 0)
            {
                IEnumerator e = co._stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex)
                {
                    Errors.Add(ex);
                    Debug.LogException(ex);
                    co._done = true;
                    return;
                }
                if (!more) { co._stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co._stack.Push(nested); continue; }
                co._wait = y;
                co._frame = Time.frameCount;
                if (y is WaitForSeconds ws) co._resumeAt = Time.time + ws._seconds;
                return;
            }
            co._done = true;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co._wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= co._resumeAt;
                case WWW www: return www.isDone;
                case Coroutine other: return other._done || other._stopped;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                // Any other yielded value, WaitForFixedUpdate included, resumes on a later frame's
                // coroutine pass after Update; Unity resumes WaitForFixedUpdate after the next
                // fixed step instead.
                default: return Time.frameCount > co._frame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co._done || co._stopped) continue;
                if (!co._owner || !co._owner.gameObject.IsLive) { co._stopped = true; continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
            _coroutines.RemoveAll(c => c._done || c._stopped);
        }

        // ---------------------------------------------------------------- frames

        static void RunStarts()
        {
            while (_pendingStart.Count > 0)
            {
                MonoBehaviour mb = _pendingStart[0];
                _pendingStart.RemoveAt(0);
                if (mb._started || mb._destroyed || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                Invoke(mb, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb && mb._started && mb.enabled && !mb._destroyed && go.IsLive) Invoke(mb, message);
            }
        }

        /// <summary>Runs one frame: starts, fixed update and physics, update, coroutines, late update,
        /// end of frame, then deferred destroys and scene loads.</summary>
        public static void RunFrame()
        {
            WWW.CompletePending();
            Input.BeginFrame();
            Time._frameCount++;
            Time._unscaledTime += FrameTime;
            Time._time += FrameTime * Time.timeScale;
            RunStarts();
            _fixedAccumulator += FrameTime * Time.timeScale;
            // The fixed step uses FrameTime, so with a time scale of 1 there is one FixedUpdate
            // and one physics step per frame; Unity steps by Time.fixedDeltaTime, which is
            // separate from the frame time.
            while (_fixedAccumulator >= FrameTime - 1e-6f && FrameTime > 0)
            {
                _fixedAccumulator -= FrameTime;
                Time._inFixed = true;
                Broadcast("FixedUpdate");
                Physics.Step(FrameTime);
                Time._inFixed = false;
                RunStarts();
            }
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            while (_sceneOps.Count > 0)
            {
                var op = _sceneOps[0];
                _sceneOps.RemoveAt(0);
                DoSceneOp(op.scene, op.additive, op.unload);
                ProcessDestroys();
            }
            Input.EndFrame();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) RunFrame(); }

        /// <summary>Runs frames until the condition holds (checked before each frame); false if it never did.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return false;
                RunFrame();
            }
            return condition();
        }

        /// <summary>Sends a message (OnApplicationPause, OnApplicationQuit...) to every live script.</summary>
        public static void SendToAll(string message, object arg = null)
        {
            foreach (GameObject go in LiveObjects())
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Invoke(mb, message, arg);
        }

        /// <summary>Destroys every object, prefab and scene and puts time, input and settings back.</summary>
        public static void Reset()
        {
            _building++;
            foreach (GameObject go in _objects.ToArray()) { go._destroyed = true; foreach (Component c in go._components) c._destroyed = true; }
            _building--;
            _objects.Clear();
            _pendingStart.Clear();
            _coroutines.Clear();
            _toDestroy.Clear();
            _sceneOps.Clear();
            _loadedScenes.Clear();
            _assetRoot = null;
            _fixedAccumulator = 0;
            FrameTime = 1f / 60f;
            ActiveScene = null;
            QuitRequested = false;
            Errors.Clear();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            WWW.CompletePending();
            Debug.Lines.Clear();
            QualitySettings._level = 1;
            // The random generator gets a fixed seed on every reset, so runs repeat the same
            // sequence; Unity seeds it differently on each start of the player.
            Random.InitState(12345);
            AudioListener.pause = false;
        }
    }
}
