/*
 * Holds the save data for one placed cell: its prefab id, the cell, a random seed, its assets,
 * destination asset indices, altitude and NPC spawn settings. The Data property turns this into a
 * dictionary of plain lists and numbers, and reads such a dictionary back. The getter writes a key
 * only when its part is set, so the setter resets each part whose key is missing.
 */
using System;
using System.Collections.Generic;

public class IWCellData {
	public int prefabid;
	public IWCell cell;
	public uint randomseed;
	public BetterList<IWAssetData> assets = new BetterList<IWAssetData>();

	public bool destinations;
	public int altitude = 0;
	public BetterList<int> destassets;
	public BetterList<IWNPCData> npctargets;
	public int maxnpcs = 0;
	public int minnpcs = 0;
	public IWSubLevel sublevel;

	public IWCellData(int prefid, IWCell c) {
		prefabid = prefid;
		cell = c;
	}

	public override string ToString() {
		return prefabid.ToString();
	}

	public System.Collections.IDictionary Data {
		get {
			Dictionary<string,object> d = new Dictionary<string, object>();
			d.Add("id", prefabid);
			// destassets must be non-null whenever destinations is true, because it is enumerated
			// here.
			if (destinations) {
				List<int> de = new List<int>();
				foreach (int i in destassets) {
					de.Add(i);
				}
				d.Add("dst", de);
			}
			// Zero altitude is left out, and the setter reads a missing "alt" back as 0, so the
			// value survives the round trip.
			if (altitude != 0)
				d.Add("alt", altitude);
			if (assets.size > 0) {
				List<object> a = new List<object>();
				foreach (IWAssetData x in assets) {
					a.Add(x.Data);
				}
				d.Add("assets", a);
			}
			if (npctargets != null && npctargets.size > 0) {
				Dictionary<string, object> npcd = new Dictionary<string, object>();
				npcd.Add("min", minnpcs);
				npcd.Add("max", maxnpcs);
				List<System.Collections.IList> targets = new List<System.Collections.IList>();
				foreach (IWNPCData n in npctargets) {
					targets.Add(n.Data);
				}
				npcd.Add("targets", targets);
				d.Add("npcs", npcd);
			}
			return d;
		}

		set {
			System.Collections.IDictionary d = value;
			prefabid = SSTools.GetDictInt("id",d);
			if (d.Contains("dst")) {
				destinations = true;
				System.Collections.IList des = d["dst"] as System.Collections.IList;
				if (des != null) {
					if (destassets == null)
						destassets = new BetterList<int>();
					else
						destassets.Clear();
					foreach (object i in des) {
						// Each element must be a boxed Int64, or the unboxing cast throws; a list
						// of boxed int values is rejected here.
						destassets.Add((int)(Int64)i);
					}
				}
			} else {
				destinations = false;
				if (destassets != null)
					destassets.Clear();
			}
			if (d.Contains("alt")) {
				altitude = SSTools.GetDictInt("alt",d);
			} else {
				altitude = 0;
			}
			if (d.Contains("assets")) {
				System.Collections.IList a = d["assets"] as System.Collections.IList;
				assets.Clear();
				// Each asset entry must itself be a list, which IWAssetData.Data then parses.
				foreach (System.Collections.IList i in a) {
					IWAssetData x = new IWAssetData();
					x.Data = i;
					assets.Add(x);
				}
			} else {
				assets.Clear();
			}
			if (d.Contains("npcs")) {
				System.Collections.IDictionary npcd = d["npcs"] as System.Collections.IDictionary;
				minnpcs = SSTools.GetDictInt("min",npcd);
				maxnpcs = SSTools.GetDictInt("max",npcd);
				// The "targets" key is required whenever "npcs" is present.
				System.Collections.IList targets = npcd["targets"] as System.Collections.IList;
				if (npctargets == null) {
					npctargets = new BetterList<IWNPCData>();
				} else {
					npctargets.Clear();
				}
				foreach (System.Collections.IList i in targets) {
					IWNPCData n = new IWNPCData();
					n.Data = i;
					npctargets.Add(n);
				}
			} else {
				minnpcs = 0;
				maxnpcs = 0;
				if (npctargets != null)
					npctargets.Clear();
			}
		}
	}

}
