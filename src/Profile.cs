/*
 * Profile works directly on one dictionary: each property reads and writes its keys in place.
 * LocalPlayer can therefore save that same dictionary as the "Profile" entry and rebuild a Profile
 * from it. Secure is a plain property outside the dictionary, so it is not saved.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Profile {
    private IDictionary _dict;

    public Profile( IDictionary dict ) {
        _dict = dict;
    }

    public bool Secure {
        get;set;
    }

    public IDictionary Dict {
        get{ return _dict;}
    }

    public int ID {
        get {
            return SSTools.GetDictInt("id", _dict );
        }
        set {
            _dict["id"] = value;
        }
    }

    public string SaveKey {
        get {
            return _dict["savekey"] as string;
        }
        set {
            _dict["savekey"] = value;
        }
    }

    public string UniqueId {
        get {
            return _dict["uniqueid"] as string;
        }
        set {
            _dict["uniqueid"] = value;
        }
    }

    public bool Saved {
        get { return SSTools.GetDictInt("saved", _dict)!=0; }
        set { _dict["saved"] = value ? 1:0; }
    }

    public int StatSerial {
        get { return SSTools.GetDictInt("statserial", _dict); }
        set { _dict["statserial"] = value; }
    }

    public string Name {
        get { return _dict["name"] as string; }
        set { _dict["name"] = value; }
    }
    
    /// <summary>
    /// Creates an empty "stats" list on first read, so AddStats always has a list to append to.
    /// </summary>
    public IList Stats {
        get {
            if( !_dict.Contains("stats") ) {
                _dict["stats"] = new List<object>();
            }
            return _dict["stats"] as IList;
        }
        set {
            _dict["stats"] = value;
        }
    }
    
    public Stats AddStats() {
        Dictionary<string, object> d = new Dictionary<string, object>();
        Stats.Add(d);
        return new Stats(d);
    }

    /// <summary>
    /// Removal matches the stored dictionary by reference. GetNextStats returns the first entry, or
    /// null when the list is empty.
    /// </summary>
    public void RemoveStats(Stats s) {
        if( _dict.Contains("stats") ) {
             (_dict["stats"] as IList).Remove(s.Dict);
        }
    }
        
    public Stats GetNextStats() {
        IList l = Stats;
        if( l.Count>0 ) {
            return new Stats(l[0] as IDictionary);
        }
        return null;
    }
}
