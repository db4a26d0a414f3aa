using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers: the callback types, encoding and hashing, the save encryption, readers of
/// parsed JSON dictionaries, time format, bounds and the device description.
/// </summary>
public static class SSTools
{
    public delegate void Callback();
    public delegate void CallbackArg(object arg);

    public static readonly Color darkgreen = new Color(0f, 0.5f, 0f);
    public static readonly Color orange = new Color(1f, 0.5f, 0f);

    public static string GetBase64(byte[] data)
    {
        return Convert.ToBase64String(data);
    }

    // URL-safe base64: '-' and '_' for '+' and '/', no '=' padding.
    public static string GetBase64dux(byte[] data)
    {
        return GetBase64(data).Replace('+', '-').Replace('/', '_').TrimEnd('=');
    }

    public static byte[] GetBytes(string base64)
    {
        return Convert.FromBase64String(base64);
    }

    public static byte[] GetMD5(string s)
    {
        return MD5.HashData(Encoding.UTF8.GetBytes(s));
    }

    public static string GetHexString(byte[] data)
    {
        return Convert.ToHexStringLower(data);
    }

    // AES-CBC with the SHA-256 of the key string and the 16-byte iv; base64 text out.
    public static string Encrypt(string data, string key, byte[] iv)
    {
        try
        {
            using (Aes aes = Cipher(key)) return GetBase64(aes.EncryptCbc(Encoding.UTF8.GetBytes(data), iv));
        }
        catch (Exception)
        {
            return null;
        }
    }

    // Null when the key, iv or data do not match (a wrong key or tampered data).
    public static string Decrypt(string data, string key, byte[] iv)
    {
        try
        {
            using (Aes aes = Cipher(key)) return Encoding.UTF8.GetString(aes.DecryptCbc(GetBytes(data), iv));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Aes Cipher(string key)
    {
        Aes aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return aes;
    }

    // The dictionary readers take a value of any type Convert accepts; a missing key gives the
    // type's default.
    private static object Get(string key, IDictionary d)
    {
        return d == null ? null : d[key];
    }

    public static int GetDictInt(string key, IDictionary d)
    {
        object o = Get(key, d);
        return o == null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
    }

    public static long GetDictLong(string key, IDictionary d)
    {
        object o = Get(key, d);
        return o == null ? 0 : Convert.ToInt64(o, CultureInfo.InvariantCulture);
    }

    public static float GetDictFloat(string key, IDictionary d)
    {
        object o = Get(key, d);
        return o == null ? 0f : ToFloat(o);
    }

    public static bool GetDictBool(string key, IDictionary d)
    {
        object o = Get(key, d);
        return o != null && Convert.ToBoolean(o, CultureInfo.InvariantCulture);
    }

    public static string GetDictString(string key, IDictionary d)
    {
        object o = Get(key, d);
        return o == null ? null : Convert.ToString(o, CultureInfo.InvariantCulture);
    }

    public static float ToFloat(object o)
    {
        return Convert.ToSingle(o, CultureInfo.InvariantCulture);
    }

    // "h:mm:ss", with "Nd " in front from one day up.
    public static string FormatTime(int seconds)
    {
        int days = seconds / 86400;
        string time = string.Format("{0}:{1:00}:{2:00}", seconds / 3600 % 24, seconds / 60 % 60, seconds % 60);
        return days > 0 ? days + "d " + time : time;
    }

    // The union of the renderer bounds under go; an empty box at its position when it has none.
    public static Bounds CalculateBounds(GameObject go)
    {
        Bounds b = new Bounds(go.transform.position, Vector3.zero);
        bool first = true;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
        {
            if (first) b = r.bounds; else b.Encapsulate(r.bounds);
            first = false;
        }
        return b;
    }

    public static string GetDeviceDescription()
    {
        return SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem;
    }
}
