/*
 * A placed asset whose trigger tells IWEffectManager whether the area is outdoors and snowy when a
 * collider tagged IWTrigger enters.
 */
using UnityEngine;
using System;
using System.Collections;

public class IWEffectTrigger : IWAsset {
	public bool Snow = false;
	public bool Outdoors = true;

	public override void DeSerializeCustom (object custom)	{
		System.Collections.IList c = custom as System.Collections.IList;
		// Stored as [outdoors 1/0, snow 2/1]. Snow reads as 2 so that it matches the effect number
		// sent on entry.
		Outdoors = (Convert.ToInt32(c[0]) > 0);
		Snow = (Convert.ToInt32(c[1]) == 2);
	}

	public override object SerializeCustom()	{
		return new System.Collections.Generic.List<int>() {
			Outdoors ? 1 : 0,	Snow ? 2 : 1
		};
	}

	void OnTriggerEnter(UnityEngine.Collider other) {
		IWEffectManager eff = IWEffectManager.Instance;
		if (eff != null && other.tag=="IWTrigger") { 
			eff.ActivateEffect(Snow ? 2 : 1, Outdoors);		
		}
	}
		
}
