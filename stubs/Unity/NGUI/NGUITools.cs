// Stand-in for NGUI's NGUITools (the UI library): UI sound, hierarchy helpers.
using UnityEngine;

public static class NGUITools
{
    static AudioSource mSource;

    /// <summary>
    /// Kept only in memory in this stub; NGUI loads and saves it through PlayerPrefs.
    /// </summary>
    public static float soundVolume { get; set; } = 1f;

    /// <summary>Plays on a hidden object that survives scene loads; scaled by soundVolume.</summary>
    public static AudioSource PlaySound(AudioClip clip, float volume)
    {
        volume *= soundVolume;
        if (clip == null || volume <= 0f) return null;
        if (!mSource)
        {
            GameObject go = new GameObject("NGUI Sound");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            mSource = go.AddComponent<AudioSource>();
        }
        // Needs no AudioListener in the scene here, unlike NGUI, which plays on the listener's
        // object and returns null when there is none.
        mSource.PlayOneShot(clip, volume);
        return mSource;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }
}
