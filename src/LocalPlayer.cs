/*
 * Holds the local player's settings, owned items, in-app purchases and active profile behind one
 * shared instance. Save turns settings, profile and game data into JSON and stores it encrypted in
 * PlayerPrefs with an MD5 serial and the profile's unique id. Load reverses those steps and
 * rejects data whose recomputed serial differs. Server saves are not decrypted; they are checked
 * against a hash salted with a caller-supplied offset. Purchases and refunds wait in lists guarded
 * by locks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public enum Quality { eVeryHigh, eHigh, eMedium, eLow, eVeryLow, eCustom };


public class  LocalPlayer {
	public int VehicleID = 3;
	public int DriveCam = 2;
	public float SoundFxVolume = 0.4f;
	public float MusicVolume = 0.4f;
	public float SSensitivity = 1.0f;
	public float CargoCoef = 0.5f;
	public float TimeOfDay = 0.5f;
	public int DayLength = 1200;
	public bool ServerSaved = true;
	public float FuelPrice = 1.0f;
	public bool Traffic = true;
	public bool Rated = false;

	public InputMode InputMode = InputMode.eTilt;
    public GearboxType Gearbox;
	public int DayNightType = 0;
	public int RainMode = 0;
	public int ShadowMode = 0; // 0 - normal, 1 - enabled, 2 - disabled
	public int MirrorMode = 0; // 0 - normal, 1 - enabled, 2 - disabled
	public string Spawn = "8_7 IWWest";
	public int AdConf = 1;

	public float TimeStart = 0.0f;
	public string Token;
	public int Jobs = 0;
	public int AdValue = 0;
    public string SaveGameVersion;
	public Quality GameQuality = Quality.eVeryHigh;
	private int _funds = 0;
	public bool SaveGameLoaded = false;
    public bool RealGameplay = false;
    public bool LoadAdOnLevelLoad = false;
    protected string _deviceid;

	protected List<Product> _purchases = new List<Product>();
	protected List<Product> _refunds = new List<Product>();
	protected Dictionary<int, bool> _items = new Dictionary<int, bool>();
	protected Dictionary<string, bool> _iaps = new Dictionary<string, bool>();
    protected Dictionary<string, bool> _freeiaps = new Dictionary<string, bool>();
    
    protected Profile _activeProfile;

    private static LocalPlayer _instance;
    private AdsManager _ads;

	/// <summary>
	/// The constructor is private, so every caller shares the object returned by Instance; it
	/// starts with a profile from CreateNewProfile.
	/// </summary>
	private LocalPlayer() {
	    _activeProfile = CreateNewProfile();
        _ads = new AdsManager();
	}

	/// <summary>
	/// The value is stored multiplied by 29 and divided back on read, so setting 10 stores 290 and
	/// reads 10. Only this setter writes _funds, so reads are exact while value*29 fits in an int,
	/// which holds up to 74,051,160.
	/// </summary>
	public int Funds {
		get{
			return _funds/29;
		}
		set {
			_funds = value*29;
		}
	}
    
    /// <summary>
    /// Built lazily from 16 random bytes, each 0 to 255 because Range's integer maximum is
    /// exclusive, and formatted by GetHexString. LoadFromString replaces it with a saved id when
    /// one exists, and PrepareSaveData reads it, so the first save fixes it.
    /// </summary>
    public string DeviceID {
        get {
            if( _deviceid==null ) {
                byte[] buf = new byte[16];
                for( int i = 0; i<16; i++ ) {
                    buf[i] = (byte)UnityEngine.Random.Range(0, 256);
                }
                _deviceid = SSTools.GetHexString(buf);
            }
            return _deviceid;
        }
    }

    public AdsManager Ads {
        get {
            return _ads;
        }
    }
    
    public bool Online {
        get {
            return !String.IsNullOrEmpty(Token);
        }
    }
	
	public static LocalPlayer Instance() {
		if( _instance==null ) {
			_instance = new LocalPlayer();
		}
		return _instance;
	}

	public bool IsItem( int id ) {
		return _items.ContainsKey(id);
	}

	/// <summary>
	/// Adding an id that is already present, or removing one that is missing, does nothing.
	/// </summary>
	public void AddItem( int id ) {
		if( !IsItem(id) ) {
			_items.Add(id, true);
		}
	}

	public void RemoveItem( int id ) {
		if( IsItem(id) ) {
			_items.Remove(id);
		}
	}

	public void ClearItems() {
		_items.Clear ();
	}

	public void AddIap( string iapid ) {
		if( !_iaps.ContainsKey(iapid) ) {
			_iaps.Add( iapid, true );
		}
	}

	public bool IsIap( string iapid ) {
		return _iaps.ContainsKey(iapid);
	}

	public void ClearIap() {
		_iaps.Clear();
	}

    public void AddFreeIap(string iapid) {
		if( !_freeiaps.ContainsKey(iapid) ) {
			_freeiaps.Add(iapid, true);
		}
	}

	public bool IsFreeIap(string iapid) {
		return _freeiaps.ContainsKey(iapid);
	}

	public void ClearFreeIap() {
		_freeiaps.Clear();
	}
    
    /// <summary>
    /// The default profile has id -1, an empty token and no "uniqueid" entry. Its UniqueId
    /// therefore reads null, and Save encrypts with the bare key "SS".
    /// </summary>
    public Profile CreateNewProfile() {
        Dictionary<string, object> data = new Dictionary<string, object>{
            { "name", "Cargo Company Inc." },
            { "id", -1 },
            { "token", String.Empty }
        };
        return new Profile(data);
    }

	public Profile ActiveProfile {
        get {
            return _activeProfile;
        }
        set {
            _activeProfile = value;
        }
	}

    /// <summary>
    /// The core settings are always written. Steering, cargo coefficient, day-night, rain, shadow
    /// and mirror entries are written only when they differ from their field defaults.
    /// </summary>
    private Dictionary<string, object> PrepareSaveData( GameDataProperties gdp ) {
	    Dictionary<string, object> d = new Dictionary<string, object>();
	    d.Add("Version", CTSGlobals.VERSION);
	    d.Add("MusicVolume", MusicVolume);
	    d.Add("SoundFxVolume", SoundFxVolume);
	    d.Add("VehicleID", VehicleID);
	    d.Add("InputMode", (int)InputMode);
	    d.Add("Quality", (int)GameQuality);
	    d.Add("Gearbox", (int)Gearbox);
	    d.Add("Rated", Rated ? 1:0 );
	    d.Add("DriveCam", DriveCam);
	    d.Add("Traffic", Traffic ? 1:0 );
	    d.Add("DeviceID", DeviceID );
 		if( SSensitivity!=1.0f ) {
			d.Add("Steering", SSensitivity);
		}
		if( CargoCoef!=0.5f ) {
			d.Add("CargoCoef", CargoCoef);
		}
		if( DayNightType!=0) {
			d.Add("DayNightType", DayNightType);
		}
		if( RainMode!=0 ) {
			d.Add("RainMode", RainMode);
		}
		if( ShadowMode!=0 ) {
			d.Add("ShadowMode", ShadowMode);
		}
		if( MirrorMode!=0 ) {
			d.Add("MirrorMode", MirrorMode);
		}
	    d.Add("Profile", _activeProfile.Dict);
	    d.Add("GameData", gdp.Data);
	    return d;
    }

	public void Save ( GameDataProperties gdp ) {
	    Dictionary<string, object> fileOut = PrepareSaveData(gdp);
        string data = MiniJSONSS.Json.Serialize(fileOut);
	    // The MD5 of the plain JSON is both the stored serial and the third Encrypt argument. The
	    // unique id is part of the key, which is why Load reads back all three stored values.
	    byte[] buf = SSTools.GetMD5(data);
	    string serial = SSTools.GetBase64(buf);
	    if( String.IsNullOrEmpty(ActiveProfile.UniqueId) ) {
	        Debug.Log("Save with no Uniqueid");
            data = SSTools.Encrypt(data, "SS", buf);
        } else {
            data = SSTools.Encrypt(data, "SS"+ActiveProfile.UniqueId, buf);
        }
        // A null result from Encrypt leaves the previous save in PlayerPrefs untouched.
        if( data==null ) {
            return;
        }
		PlayerPrefs.SetString("save", data);
		PlayerPrefs.SetString("serial", serial );
        PlayerPrefs.SetString("uniqueid", ActiveProfile.UniqueId );
		PlayerPrefs.Save();
	}

    public bool Load( GameDataProperties gdp ) {
        if( !PlayerPrefs.HasKey("save") ) {
            return false;
        }
        string data = PlayerPrefs.GetString("save");
        string serial = PlayerPrefs.GetString("serial");
        string uniqueId = PlayerPrefs.GetString("uniqueid");
        // An empty serial fails early. After decryption the MD5 is recomputed and must match the
        // stored serial, so data changed in PlayerPrefs or decrypted with another unique id is
        // rejected.
        if( serial.Length==0 ) {
            return false;
        }
        if( String.IsNullOrEmpty(uniqueId) ) {
            data = SSTools.Decrypt(data, "SS", SSTools.GetBytes(serial));
        } else {
            data = SSTools.Decrypt(data, "SS"+uniqueId, SSTools.GetBytes(serial));
        }
        if( data==null ) {
            return false;
        }
        byte[] buf = SSTools.GetMD5(data);
        string ser = SSTools.GetBase64(buf);
        if( ser!=serial ) {
            return false;
        }
        return LoadFromString(data, gdp);
    }

    public bool LoadServerSave( IDictionary data, GameDataProperties gdp, string offset ) {
        string sd = data["save"] as string;
        if( !String.IsNullOrEmpty(sd) ) {
            string key = data["savekey"] as string;
            string serial = data["ss"] as string;
            // The save text is converted with GetBytes, read as UTF-8, then hashed as offset +
            // "SS" + text + offset, the same form GetSaveSerial builds with key "SS". Only a
            // matching "ss" value sets the profile's SaveKey and loads the text.
            byte[] buf = SSTools.GetBytes(sd);
            sd = System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length);
            buf = SSTools.GetMD5(offset+"SS"+sd+offset);
            string ser = SSTools.GetBase64(buf);
            if( ser==serial ) {
                ActiveProfile.SaveKey = key;
                return LoadFromString(sd, gdp);
            }
        }
        return false;
    }

    private bool LoadFromString( string data, GameDataProperties gdp ) {
 	    var fileOut = MiniJSONSS.Json.Deserialize(data) as Dictionary<string, object>;
		if( fileOut==null ) {
			return false;
		}
 	    
 	    // Core keys are read unconditionally. Optional keys are read only when present, and a
 	    // missing one keeps the field's current value rather than its default: a save without
 	    // "Steering" leaves an SSensitivity of 1.5 at 1.5.
 	    SaveGameVersion = SSTools.GetDictString("Version", fileOut);
        MusicVolume = SSTools.GetDictFloat("MusicVolume", fileOut);
        SoundFxVolume = SSTools.GetDictFloat("SoundFxVolume", fileOut);
        VehicleID = SSTools.GetDictInt("VehicleID", fileOut);
        InputMode = (InputMode)SSTools.GetDictInt("InputMode", fileOut);
        Gearbox = (GearboxType)SSTools.GetDictInt("Gearbox", fileOut);
        GameQuality = (Quality)SSTools.GetDictInt("Quality", fileOut);
	    if( fileOut.ContainsKey("Spawn") ) {
		    Spawn = SSTools.GetDictString("Spawn", fileOut);
	    }
        int n = SSTools.GetDictInt("Rated", fileOut);
        Rated = n==1 ? true : false;
	    if( fileOut.ContainsKey("Traffic") ) {
		    n = SSTools.GetDictInt("Traffic", fileOut);
		    Traffic = n==1 ? true : false;
	    }
 
        DriveCam = SSTools.GetDictInt("DriveCam", fileOut);
		if( fileOut.ContainsKey("Steering") ) {
			SSensitivity = SSTools.GetDictFloat("Steering", fileOut);
		}
		if( fileOut.ContainsKey("CargoCoef") ) {
			CargoCoef = SSTools.GetDictFloat("CargoCoef", fileOut);
		}
		if( fileOut.ContainsKey("DayNightType") ) {
			DayNightType = SSTools.GetDictInt("DayNightType", fileOut);
		}
		if( fileOut.ContainsKey("RainMode") ) {
			RainMode = SSTools.GetDictInt( "RainMode", fileOut);
		}
		if( fileOut.ContainsKey("ShadowMode") ) {
			ShadowMode = SSTools.GetDictInt("ShadowMode", fileOut);
		}
		if( fileOut.ContainsKey("MirrorMode") ) {
			MirrorMode = SSTools.GetDictInt("MirrorMode", fileOut);
		}
	    if( fileOut.ContainsKey("DeviceID") ) {
		    _deviceid = SSTools.GetDictString("DeviceID", fileOut);
	    }
	    
        // The profile is replaced by a new Profile over the saved dictionary, and the game data is
        // handed to gdp as it is.
        if( fileOut.ContainsKey("Profile") ) {
            _activeProfile = new Profile(fileOut["Profile"] as IDictionary);
        }
        if( fileOut.ContainsKey("GameData") ) {
		    gdp.Data = fileOut["GameData"];
        }

        return true;
    }

    /// <summary>
    /// Sends the same data as a local save, minus the profile and device id, as plain JSON.
    /// </summary>
    public string GetSaveForServer( GameDataProperties gdp ) {
	    Dictionary<string, object> d = PrepareSaveData(gdp);
	    if( d.ContainsKey("Profile") ) {
		    d.Remove("Profile");
	    }
	    if( d.ContainsKey("DeviceID") ) {
		    d.Remove("DeviceID");
	    }
	    return MiniJSONSS.Json.Serialize(d);
    }


    public static string GetSaveSerial( string s, string key, string offset ) {
	    byte[] buf = SSTools.GetMD5(offset+key+s+offset);
	    return SSTools.GetBase64(buf);
    }

	/// <summary>
	/// Returns the oldest purchase without removing it, so callers remove it with RemovePurchase.
	/// GetRefund, by contrast, removes the item it returns.
	/// </summary>
	public Product GetPurchase() {
  		Product p = null;
  		lock(_purchases){
  			if( _purchases.Count>0 ) {
  				p = _purchases[0];
			}
  		}
		return p;
	}
	
	public void RemovePurchase( Product e ) {
  		lock(_purchases){
  			_purchases.Remove(e);
		}
	}
	
	public void AddPurchase( Product e ) {
  		lock(_purchases){
			_purchases.Add(e);
		}
	}

	public Product GetRefund() {
  		Product p = null;
  		lock(_refunds){
  			if( _refunds.Count>0 ) {
  				p = _refunds[0];
  				_refunds.Remove(p);
			}
  		}
		return p;
	}

	public void AddRefund( string id ) {
	}


	/// <summary>
	/// Ads are shown unless either of the two no-ads purchases is owned.
	/// </summary>
	public bool IsAds() {
		return !(IsIap("com.jallerel.cts.noads") || IsIap("com.jallerel.cts.noads_beta") );
	}
	
	/// <summary>
	/// Mode 0 follows quality and is on only for eVeryHigh and eHigh; 1 forces shadows on, and 2 or
	/// any other value turns them off. IsMirrors applies the same rule to MirrorMode.
	/// </summary>
	public bool IsShadows() {
		if( ShadowMode==0 ) {
			return (GameQuality==Quality.eVeryHigh || GameQuality==Quality.eHigh);
		} else if( ShadowMode==1 ) {
			return true;
		} else if( ShadowMode==2 ) {
			return false;
		}
		return false;
	}

	public bool IsMirrors() {
		if( MirrorMode==0 ) {
			return (GameQuality==Quality.eVeryHigh || GameQuality==Quality.eHigh);
		} else if( MirrorMode==1 ) {
			return true;
		} else if( MirrorMode==2 ) {
			return false;
		}
		return false;
	}
	
}
