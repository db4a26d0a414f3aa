/*
 * Static settings and flags shared across the game. VERSION appends "Beta" to the base version
 * when Beta is set. IsLowMemory is true when Force512MB is set or the device reports 1 to 512 MB,
 * so a zero or unknown size never counts.
 */
using UnityEngine;
using UnityEngine.Purchasing.Security;
using System;


public class CTSGlobals {
	public static bool BillerReady;
	public static bool ShowFPS = false;
	public static bool Force512MB = false;
	public static bool Beta = false;
    
    public static string GooglePlayKey {
        get {
            return SSTools.GetBase64(GooglePlayTangle.Data());
        }
    }

	private static string __VERSION = "v1.10.1";
	public static string VERSION {
		get { return __VERSION + (Beta ? "Beta" : String.Empty ); }
	}

	public static string NextLevelName = "Menu";
	public static int WorldId = 5;
	public static bool GooglePlay = true;
	public static string API_URL = "https://api.example:12000/cts";

	public static bool IsLowMemory() {
        return Force512MB || ( SystemInfo.systemMemorySize>0 && SystemInfo.systemMemorySize <= 512 );
	}
}
