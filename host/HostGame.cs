using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// What the host does in Unity's place: registers the scene builders, starts the game in a scene
/// and turns typed commands into frames and input. The tests use it the same way.
/// </summary>
public static class HostGame
{
    /// <summary>Resets the engine, points the game at the server (a new in-process stand-in unless
    /// an API URL is given) and loads the first scene. Returns the started server, if any.</summary>
    public static GameServer.Server Start(string scene, string prefsPath, string apiUrl = null)
    {
        Runtime.Reset();
        PlayerPrefs.FilePath = prefsPath;
        GameServer.Server server = null;
        if (apiUrl == null)
        {
            server = GameServer.Server.Start(0, Path.Combine(AppContext.BaseDirectory, "Assets", "Maps"));
            apiUrl = server.ApiUrl;
        }
        CTSGlobals.API_URL = apiUrl;
        Scenes.Register();
        Runtime.LoadScene(scene);
        return server;
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Command(string line)
    {
        string[] a = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return "";
        switch (a[0])
        {
            case "frames": Runtime.RunFrames(a.Length > 1 ? int.Parse(a[1]) : 1); return "";
            case "tap": Tap(a[1], a.Length > 2 ? a[2] : null); return "";
            case "press": Find(a[1]).SendMessage("OnPress", true); return "";
            case "release": Find(a[1]).SendMessage("OnPress", false); return "";
            case "slide": Find(a[1]).GetComponent<UISlider>().value = F(a[2]); return "";
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); return "";
            case "axis": Input.SetAxis(a[1], F(a[2])); return "";
            case "button": Input.SetButton(a[1], a[2] == "down"); return "";
            case "tilt": Input.acceleration = new Vector3(F(a[1]), 0f, -1f); return "";
            case "pad": Input.JoystickNames = new[] { a[1] }; return "";
            case "frametime": Runtime.FrameTime = F(a[1]); return "";
            case "pause": Runtime.SendToAll("OnApplicationPause", a[1] == "true"); return "";
            case "show": return Show();
            default: return "unknown command: " + a[0] + "\n";
        }
    }

    static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The shown object at path; PATH#N is the N-th shown object with that path, in scene order.</summary>
    static GameObject Find(string path)
    {
        int hash = path.LastIndexOf('#'), n;
        if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n)) path = path.Substring(0, hash); else n = 1;
        return Runtime.SceneObjects().Where(g => Runtime.PathOf(g) == path).Skip(n - 1).FirstOrDefault()
            ?? throw new ArgumentException("no active object " + path + (n > 1 ? " #" + n : ""));
    }

    /// <summary>Taps what the player sees at path, as NGUI's camera does: press, release, click; or
    /// sends the given message to it.</summary>
    public static void Tap(string path, string method = null)
    {
        GameObject go = Find(path);
        if (method != null) { go.SendMessage(method); return; }
        go.SendMessage("OnPress", true);
        go.SendMessage("OnPress", false);
        go.SendMessage("OnClick");
    }

    /// <summary>The screen: the loaded scenes and the quality level, then the text of every active
    /// label, with its object path.</summary>
    public static string Show()
    {
        var sb = new StringBuilder("scenes: " + string.Join(", ", Runtime.LoadedScenes) + "; quality level: " + QualitySettings.GetQualityLevel() + "\n");
        foreach (GameObject go in Runtime.SceneObjects())
        {
            UILabel l = go.GetComponent<UILabel>();
            if (l != null && l.enabled && !string.IsNullOrEmpty(l.text)) sb.Append(Runtime.PathOf(go)).Append(": ").Append(l.text.Replace("\n", " | ")).Append('\n');
        }
        return sb.ToString();
    }
}
