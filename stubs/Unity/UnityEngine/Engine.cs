// Stand-in for the Unity engine's static services: time, input, application, screen, device info,
// quality and render settings, resources, logging, PlayerPrefs and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static float _time, _unscaledTime;
        internal static int _frameCount;
        internal static bool _inFixed;
        static readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        public static float timeScale = 1f;
        public static float time => _time;
        public static float deltaTime => _inFixed ? fixedDeltaTime : Runtime.FrameTime * timeScale;
        public static float unscaledDeltaTime => Runtime.FrameTime;
        /// <summary>
        /// Equals the frame time in this stub, unlike Unity, where fixedDeltaTime is its own
        /// settable value, 0.02 s by default.
        /// </summary>
        public static float fixedDeltaTime => Runtime.FrameTime;
        public static int frameCount => _frameCount;
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void Reset() { _time = _unscaledTime = 0; _frameCount = 0; timeScale = 1f; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, LeftShift, LeftControl
    }

    /// <summary>Input is set by the host or a test through the stand-in-only setters.</summary>
    public static class Input
    {
        static readonly HashSet<string> _held = new HashSet<string>(), _down = new HashSet<string>(), _up = new HashSet<string>();
        static readonly HashSet<string> _hold = new HashSet<string>(), _release = new HashSet<string>(), _tap = new HashSet<string>(), _untap = new HashSet<string>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static string[] JoystickNames = new string[0];
        public static Vector3 acceleration { get; set; } = new Vector3(0, 0, -1);

        public static bool GetKey(KeyCode k) => _held.Contains("key:" + k);
        public static bool GetKeyDown(KeyCode k) => _down.Contains("key:" + k);
        public static bool GetButtonDown(string b) => _down.Contains(b);
        public static bool GetButtonUp(string b) => _up.Contains(b);
        /// <summary>
        /// An axis that was never set gives 0 in this stub; Unity throws ArgumentException for an
        /// axis not defined in the input settings.
        /// </summary>
        public static float GetAxisRaw(string a) => _axes.TryGetValue(a, out float v) ? v : 0f;
        public static string[] GetJoystickNames() => JoystickNames;

        /// <summary>Stand-in: presses a key for exactly the next frame.</summary>
        public static void PressKey(KeyCode k) => _tap.Add("key:" + k);
        /// <summary>Stand-in: holds or lets go of a virtual button from the next frame on.</summary>
        public static void SetButton(string b, bool held) => (held ? _hold : _release).Add(b);
        /// <summary>Stand-in: sets a virtual axis.</summary>
        public static void SetAxis(string a, float v) => _axes[a] = v;

        internal static void BeginFrame()
        {
            foreach (string b in _release.Concat(_untap)) if (_held.Remove(b)) _up.Add(b);
            _untap.Clear();
            foreach (string b in _hold.Concat(_tap)) if (_held.Add(b)) _down.Add(b);
            _untap.UnionWith(_tap);
            _hold.Clear(); _release.Clear(); _tap.Clear();
        }

        internal static void EndFrame() { _down.Clear(); _up.Clear(); }

        internal static void Reset()
        {
            foreach (var s in new[] { _held, _down, _up, _hold, _release, _tap, _untap }) s.Clear();
            _axes.Clear();
            JoystickNames = new string[0];
            acceleration = new Vector3(0, 0, -1);
        }
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static string identifier { get; set; } = "com.example.truckgame";
        /// <summary>
        /// Fixed at true in this stub; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static void Quit() { Runtime.QuitRequested = true; Runtime.SendToAll("OnApplicationQuit"); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get; set; } = 4096;
        public static string deviceModel { get; set; } = "StandIn Device";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
    }

    public static class QualitySettings
    {
        internal static int _level = 1;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }
        public static void SetQualityLevel(int index) { _level = index; }
        public static int GetQualityLevel() => _level;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = new Material((Shader)null) { name = "Skybox" };
        public static Color ambientLight { get; set; }
        public static Color fogColor { get; set; }
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing in this stub; Unity unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class Debug
    {
        /// <summary>Stand-in: every line logged since the last reset.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static void Log(object message) { string s = message?.ToString() ?? "Null"; Lines.Add(s); Console.WriteLine(s); }
        public static void LogError(object message) => Log("Error: " + message);
        public static void LogException(Exception e) => Log("Exception: " + e);
        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    /// <summary>Keeps preferences in a JSON file; the host or a test names the file.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _data;
        static string _path = "playerprefs.json";

        public static string FilePath
        {
            get => _path;
            set { _path = value; _data = null; }
        }

        static Dictionary<string, string> Data
        {
            get
            {
                if (_data == null)
                    _data = File.Exists(_path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) : new Dictionary<string, string>();
                return _data;
            }
        }

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static string GetString(string key, string def = "") => Data.TryGetValue(key, out string v) ? v : def;
        public static void SetString(string key, string value) => Data[key] = value;
        public static float GetFloat(string key, float def = 0) =>
            Data.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : def;
        public static void SetFloat(string key, float value) => Data[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Only this call writes the file in this stub; Unity also writes PlayerPrefs to disk when
        /// the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(Data));
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Runtime.QueueSceneOp(sceneName, false, false);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Runtime.QueueSceneOp(sceneName, mode == LoadSceneMode.Additive, false);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Runtime.QueueSceneOp(sceneName, mode == LoadSceneMode.Additive, false);
            return new AsyncOperation();
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Runtime.QueueSceneOp(sceneName, true, true);
            return new AsyncOperation();
        }
    }
}
