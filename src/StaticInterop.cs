using UnityEngine;

// Stand-in for the native store/social bridge: logs the page it would open.
public static class StaticInterop
{
    public static void CallShowDetailStorePage()
    {
        Debug.Log("StaticInterop: open store page");
    }

    public static void CallOpenFacebookProfile()
    {
        Debug.Log("StaticInterop: open Facebook profile");
    }
}
