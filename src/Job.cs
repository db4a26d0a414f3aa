/*
 * Job and JobDestination unpack fixed positions of an IList into typed fields. Job keeps the
 * original list in Data, so callers can store it and rebuild an equal Job from it later.
 * Destinations are attached separately through AddDestination. The string targets come through
 * TargetDestination, whose positions the port and destination getters read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Job {
    private int _id;
    private string _name;

    private bool _lightTruck;
    private int _trailer;

    private int _cargotype;
    private int _cargoid;
    private int _weight;

    private List<string> _targets;
    
    private int _progress;
	private string _pickup;

    private IList _lst;
    private BetterList<JobDestination> _destinations = new BetterList<JobDestination>();

    /// <summary>
    /// Reads positions 0 to 6 as id, cargo id, name, weight, light-truck flag, trailer and cargo
    /// type. Each numeric entry must be a boxed long, since (int)(long) throws on a boxed int or
    /// double. An empty list leaves every field at its default and Data null.
    /// </summary>
    public Job( IList data ) {
        if( data.Count>0 ) {
            _lst = data;
            _id = (int)(long)data[0];
            _cargoid = (int)(long)data[1];
            _name = data[2] as string;
            _weight = (int)(long)data[3];
            _lightTruck = ((int)(long)data[4])==0 ? false : true;
            _trailer = (int)(long)data[5];
            _cargotype = (int)(long)data[6];
        }
    }

    public IList Data {
        get {
            return _lst;
        }
    }

	public BetterList<JobDestination> Destinations {
		get{ return _destinations; }
	}

	public void AddDestination( JobDestination jd ) {
		_destinations.Add(jd);
	}

	/// <summary>
	/// Returns null for any index at or past the list size, e.g. idx 2 when two destinations are
	/// held.
	/// </summary>
	public JobDestination GetDestination(int idx) {
		if( _destinations.size>idx ) {
			return _destinations[idx];
		}
		return null;
	}

    public int Weight {
        get { return _weight; }
    }

	public string Pickup {
		get {
			return _pickup;
		}
		set {
			_pickup = value;
		}
	}

	/// <summary>
	/// Drops the last space-separated word of the first target, so "North Dock 4" gives "North
	/// Dock"; a target with no space is returned whole. This getter and the other target getters,
	/// except International, throw if TargetDestination was never set.
	/// </summary>
	public string Destination {
			get {
				if( _targets.Count>0 ) {
					int idx = _targets[0].LastIndexOf(" ");
					if( idx>=0 ){
						return _targets[0].Substring(0, idx);
					}
					return _targets[0];
				}
				return String.Empty;
			}
	}

	public bool International {
		get {
			return _targets!=null && _targets.Count>1; 
		}
	}

	/// <summary>
	/// Applies the same rule as Destination to the first target.
	/// </summary>
	public string PickupPort {
		get{
			if( _targets.Count>0 ) {
				int idx = _targets[0].LastIndexOf(" ");
				if( idx>=0 ){
					return _targets[0].Substring(0, idx);
				}
				return _targets[0];
			}
			return String.Empty;
		}
	}

	/// <summary>
	/// Targets are positional: index 1 is the delivery port, 2 the delivery destination and 3 the
	/// map. Each getter returns an empty string when the list is too short.
	/// </summary>
	public string DeliveryPort {
		get {
			if( _targets.Count>1 ) {
				return _targets[1];
			}
			return String.Empty;
		}
	}

	public string DeliveryDestination {
		get {
			if( _targets.Count>2 ) {
				return _targets[2];
			}
			return String.Empty;
		}
	}

	public string DeliveryMap {
		get {
			if( _targets.Count>3 ) {
				return _targets[3];
			}
			return String.Empty;
		}
	}

	public List<string> TargetDestination {
		get {
			return _targets;
		}
		set {
			_targets = value;
		}
	}
	
	public int Progress {
	    get {return _progress; }
	    set { _progress = value; }
	}

    public int TrailerType {
        get { return _trailer; }
    }

    public int CargoType {
        get { return _cargotype; }
    }

    public bool LightTruck {
        get { return _lightTruck; }
    }

    public string Name {
        get { return _name; }
    }

    public int ID {
        get { return _id; } 
    }

    public int CargoID { 
        get { return _cargoid; }
    }
    
    public void ClearDestinations() {
        _destinations.Clear();
    }
    
    public string DestinationCompanyIcon {
        get;
        set;
    }

    public string DestinationCompany {
        get;
        set;
    }
}

public class JobDestination {
    private int _idx;
    private int _simpledistance;
	private int _reward;
	private string _name;
    
    public JobDestination( IList data ) {
        if( data.Count>0 ) {
            _idx = (int)(long)data[0];
            _simpledistance = (int)(long)data[1];
            _reward = (int)(long)data[2];
            _name = data[3] as string;
        }
    }

	public int Idx {
		get { return _idx; }
	}
    
    public int Simpledistance {
        get { return _simpledistance; }
    }
    
    public int Reward {
        get { return _reward; }
    }
    
    public string Name {
        get { return _name; }
    }
}
