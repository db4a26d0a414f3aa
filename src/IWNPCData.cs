/*
 * NPC spawn data for a cell: an id, an integer position and target ids. Data stores these as a
 * flat integer list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

public class IWNPCData {
	public int id;
	public int posx;
	public int posz;
	public int posy;
	public List<int> targets = new List<int>();

	public IWNPCData() {}
	public IWNPCData(int id) {
		this.id = id;
	}

	public IList Data {
		get {
			List<int> o = new List<int>();
			o.Add(id);
			o.Add(posx);
			o.Add(posz);
			o.AddRange(targets);
			return o;
		}
		set {
			//{id,posx,posz,target1,target2...}
			id = Convert.ToInt32(value[0]);
			posx = Convert.ToInt32(value[1]);
			posz = Convert.ToInt32(value[2]);
			for (int i=3; i<value.Count; i++) {
				targets.Add(Convert.ToInt32(value[i]));
			}
		}
	}
}
