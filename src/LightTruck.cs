/*
 * Loads cargo onto a light truck, either on its own body or on a towed trailer. AttachCargo hides
 * the cargo object, shows its material on the truck's own cargo model and adds its weight. With a
 * trailer it also merges the wheel lists, snaps the truck onto the trailer's anchor and locks the
 * joint. DetachCargo undoes these changes, and the serialize methods save the cargo and trailer
 * placement and respawn them through the game manager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class LightTruck : VehicleInputManager
{
   	public GameObject VisualCargo;
    public Transform TrailerTowPoint;
    public TrailerType Trailer;

    private CargoBase _myCargo;
    private float _mass = 1500;

    /// <summary>
    /// The attached cargo must be a LightCargo, because its Trailer is read after the cast.
    /// </summary>
    public override void AttachCargo( CargoBase cb ) {
        base.AttachCargo(cb);
        cb.gameObject.SetActive(false);
        if( _myCargo==null ) {
            _myCargo = GetComponent<CargoBase>();
        }
        LightCargo lc = _myCargo as LightCargo;
        if( lc!=null && lc.CargoRenderer!=null ) {
            LightCargo attachedCargo = Cargo as LightCargo;
            if( attachedCargo!=null ) {
                // The array is read, edited and written back because sharedMaterials hands out a
                // copy, so editing an element in place would not reach the renderer.
                var materials = lc.CargoRenderer.sharedMaterials;
                materials[lc.MaterialSlot] = attachedCargo.CargoRenderer.sharedMaterials[attachedCargo.MaterialSlot];
                lc.CargoRenderer.sharedMaterials = materials;
            }
        }
        if( VisualCargo ) {
            VisualCargo.SetActive(true);
        }

        // The unloaded mass is recorded before any weight is added so DetachCargo can restore it.
        _mass = GetComponent<Rigidbody>().mass;
        lc = Cargo as LightCargo;
        if( lc.Trailer ) {
            // The body carries only the share the trailer does not, while the drivetrain gets the
            // full load. Mass 1500, weight 2000, CargoCoef 0.5 and WeightPercentage 0.6 give a
            // body mass of 1900 and a drivetrain total of 2500.
            GetComponent<Rigidbody>().mass += cb.Job.Weight*_gm.Local.CargoCoef*(1.0f-lc.Trailer.WeightPercentage);
            drivetrain.totalMass = _mass + cb.Job.Weight*_gm.Local.CargoCoef;
            Wheel[] trailerWheels = lc.Trailer.GetAllTrailerWheels();
            Wheel[] truckWheels = allWheels;
            Wheel[] combinedWheels = new Wheel[truckWheels.Length+trailerWheels.Length];
            truckWheels.CopyTo(combinedWheels, 0);
            trailerWheels.CopyTo(combinedWheels, truckWheels.Length);
            allWheels = combinedWheels;
            LTTrailer trailer = lc.Trailer;
            trailer.Attach();
            trailer.TruckCargo = _myCargo as LightCargo;
            // Turns the truck to the trailer's yaw while keeping its own pitch and roll. It then
            // moves the truck so TrailerTowPoint lands on the trailer's Anchor, and only after
            // that is the joint locked to the truck body.
            Vector3 euler = _transf.rotation.eulerAngles;
            euler.y = trailer.Transf.eulerAngles.y;
            _transf.rotation = Quaternion.Euler(euler);
            Vector3 offs = trailer.Anchor.position - TrailerTowPoint.position;
            _transf.Translate(offs, Space.World);
            trailer.Joint.xMotion = ConfigurableJointMotion.Locked;
            trailer.Joint.yMotion = ConfigurableJointMotion.Locked;
            trailer.Joint.zMotion = ConfigurableJointMotion.Locked;
            trailer.Joint.connectedBody = GetComponent<Rigidbody>();
            if( trailer.Stand!=null ) {
                trailer.Stand.enabled = false;
            }
        } else {
            // Without a trailer the whole scaled weight goes on the body, and the drivetrain uses
            // that same mass.
            GetComponent<Rigidbody>().mass += cb.Job.Weight*_gm.Local.CargoCoef;
            drivetrain.totalMass = GetComponent<Rigidbody>().mass;
        }
    }

	public override CargoBase Cargo {
		get{
			if( _myCargo==null ) {
				_myCargo = GetComponent<CargoBase>();
			}
			// Each read copies the truck's own CargoCenter onto the attached cargo.
			if( _cargo ) {
				_cargo.CargoCenter = _myCargo.CargoCenter;
			}
			return base.Cargo;
		}
	}

    public override CargoBase DetachCargo() {
        // Mass goes back to the value saved in AttachCargo before anything else changes.
        GetComponent<Rigidbody>().mass = _mass;
        CargoBase cargo = base.DetachCargo();
        if( _myCargo==null ) {
            _myCargo = GetComponent<CargoBase>();
        }
        LightCargo lc = _myCargo as LightCargo;
        if( lc!=null && lc.CargoRenderer!=null ) {
            var materials = lc.CargoRenderer.sharedMaterials;
            // Puts the default material back in the slot that AttachCargo overwrote.
            materials[lc.MaterialSlot] = lc.DefaultMaterial;
            lc.CargoRenderer.sharedMaterials = materials;
        }
        if( VisualCargo ) {
            VisualCargo.SetActive(false);
        }
        lc = cargo as LightCargo;
        // Frees the joint, lowers the stand and puts the cargo back at the trailer's spawn point
        // before re-enabling it. The cargo's renderer stays hidden unless
        // GameManager.IsParentTransform places it under the trailer's transform.
        if( lc.Trailer!=null ) {
            LTTrailer trailer = lc.Trailer;
            trailer.Joint.xMotion = ConfigurableJointMotion.Free;
            trailer.Joint.yMotion = ConfigurableJointMotion.Free;
            trailer.Joint.zMotion = ConfigurableJointMotion.Free;
            trailer.Joint.connectedBody = null;
            if( trailer.Stand!=null ) {
                trailer.Stand.enabled = true;
            }
            trailer.TruckCargo = null;
            lc.Transf.position = trailer.SpawnLocation.position;
            lc.Transf.rotation = trailer.SpawnLocation.rotation;
            trailer.Detach();
            lc.gameObject.SetActive(true);
            if( lc.CargoRenderer!=null ) {
                if( !GameManager.IsParentTransform(lc.CargoRenderer.transform, trailer.Transf) ) {
                    lc.CargoRenderer.gameObject.SetActive(false);
                }
            }
            lc.ActivatePickup(false);
        }
        return cargo;
    }

    public override IDictionary SerializeState() {
        IDictionary state = base.SerializeState();
        CargoBase c = Cargo;
        if( c ) {
            Dictionary<string, object> cargoOut = new Dictionary<string, object>();
		    cargoOut.Add("job", c.Job.Data);
		    cargoOut.Add("dest", c.Job.TargetDestination);
			cargoOut.Add("comp", c.Job.DestinationCompany);
		    state.Add("cargo", cargoOut);    

            LightCargo lc = c as LightCargo;
		    if( lc!=null && lc.Trailer!=null ) {
		        LTTrailer trailer = lc.Trailer;
		        cargoOut = new Dictionary<string, object>();
		        // Position and Euler rotation are rounded to two decimals, so 12.3456 is stored as
		        // 12.35. The prefab index is stored with them so DeserializeState can respawn the
		        // same trailer.
		        cargoOut.Add("pos", new float[]{ (float)Math.Round(trailer.SpawnLocation.position.x, 2), 
		            (float)Math.Round(trailer.SpawnLocation.position.y, 2), (float)Math.Round(trailer.SpawnLocation.position.z, 2) } );
                cargoOut.Add("rot", new float[]{ (float)Math.Round(trailer.SpawnLocation.eulerAngles.x, 2), 
		            (float)Math.Round(trailer.SpawnLocation.eulerAngles.y, 2), (float)Math.Round(trailer.SpawnLocation.eulerAngles.z, 2) } );
	            cargoOut.Add("tidx", trailer.PrefabIdx);
		        state.Add("lt_trailer", cargoOut);		   
		    }
        }
	    return state;
    }
    
    public override void DeserializeState( IDictionary d )
	{
	    if( d==null ) {
		    return;
		}
        // Rebuilds the Job from the raw list saved under "job". Without "lt_trailer", the cargo
        // spawns with a zero position, identity rotation and trailer index -1.
        if( d.Contains("cargo") ) {
            IDictionary c = d["cargo"] as IDictionary;
		    Job j = new Job(c["job"] as IList);

		    Vector3 tpos = Vector3.zero;
		    Vector3 trot = Quaternion.identity.eulerAngles;
		    int tidx = -1;
		    if( d.Contains("lt_trailer") ) {
			    IDictionary tp = d["lt_trailer"] as IDictionary;
			    IList pos = tp["pos"] as IList;
			    tpos = new Vector3(SSTools.ToFloat(pos[0]), SSTools.ToFloat(pos[1]), SSTools.ToFloat(pos[2]));
			    pos = tp["rot"] as IList;
			    trot = new Vector3(SSTools.ToFloat(pos[0]), SSTools.ToFloat(pos[1]), SSTools.ToFloat(pos[2]));
			    tidx = Convert.ToInt32(tp["tidx"]);
		    }

		    GameObject ls = _gm.SpawnLightCargo(j, tpos, trot, tidx);
		    CargoBase cb = ls.GetComponent<CargoBase>();
		    AttachCargo(cb);
		    // Destinations may be stored as a list, which is copied entry by entry, or as a single
		    // string, which is wrapped into a one-item list.
		    if( c.Contains("dest") ) {
				IList targets = c["dest"] as IList;
			    if( targets!=null ) {
				    List<string> dest = new List<string>(4);
				    foreach( string t in targets ) {
					    dest.Add(t);
				    }
				    j.TargetDestination = dest;
			    } else {
				    List<string> dest = new List<string>(4);	   
				    dest.Add(c["dest"] as string);
				    j.TargetDestination = dest;
			    }
		    }
		    if( c.Contains("comp") ) {
				j.DestinationCompany = c["comp"] as string;    
		    }
        }
	    
		// The base state is applied only after the cargo is attached; a null dictionary returns
		// before either happens.
		base.DeserializeState(d);
	}

    public override void OnMapShift( Vector3 shift ) {
        base.OnMapShift(shift);
        LightCargo lc = Cargo as LightCargo;
        // The trailer is moved separately from the truck, so it has to receive the same shift.
        if( lc!=null && lc.Trailer!=null ) {
            lc.Trailer.OnMapShift(shift);
        }
    }

    public override void ResetVehiclePosition( Transform location ) {
        base.ResetVehiclePosition(location);
        LightCargo lc = Cargo as LightCargo;
        if( lc!=null && lc.Trailer!=null ) {
            LTTrailer t = lc.Trailer;
            // Automatic anchor setup is off while the trailer moves. Its parts are parented to the
            // cargo, which is placed at the spawn point and turned to the target rotation; after
            // unparenting, each part shifts by the anchor-to-tow-point offset, leaving the anchor
            // on TrailerTowPoint.
            t.Joint.autoConfigureConnectedAnchor = false;
            lc.Transf.position = t.SpawnLocation.position;
            lc.Transf.rotation = t.SpawnLocation.rotation;
            foreach( GameObject comp in t.TrailerComponents ) {
                comp.transform.parent = lc.Transf;
                comp.transform.localRotation = Quaternion.identity;
            }
            lc.Transf.rotation = location.rotation;
            Vector3 offs = t.Anchor.position - TrailerTowPoint.position;
            foreach( GameObject comp in t.TrailerComponents ) {
                comp.transform.parent = null;
                comp.transform.Translate(-offs, Space.World);
            }
            t.Joint.autoConfigureConnectedAnchor = true;
        }
    }
}
