/*
 * Cargo for a light truck, picked up through a trigger collider and marked by an effect object.
 * Reset puts back the default material, and the cache key depends on whether a trailer is linked.
 */
using UnityEngine;

public class LightCargo : CargoBase
{
	public LTTrailer Trailer;
	public int MaterialSlot = 0;
	public Renderer CargoRenderer;
	public Material DefaultMaterial;
	public GameObject Effect;

	public override void Reset()
	{
		base.Reset();

		if (CargoRenderer)
		{
			// sharedMaterials returns a copy, so the slot is replaced and the array assigned back.
			Material[] mats = CargoRenderer.sharedMaterials;

			mats[MaterialSlot] = DefaultMaterial;
			CargoRenderer.sharedMaterials = mats;
		}
	}

	public void ActivatePickup(bool activate)
	{
		// The collider and the effect are switched together, so a pickup can be seen only while it
		// can be triggered.
		GetComponent<Collider>().enabled = activate;

		Effect.SetActive(activate);
	}

	public override bool IsVisibleCargo()
	{
		return Trailer != null;
	}

	public override string GetCacheKey()
	{
		if (Trailer != null)
		{
			// Linked cargo uses the trailer's key, "t|" plus the base type and prefab index, so it
			// goes back to the same pool that IWCargoCenter releases to.
			return "t|" + Trailer.BaseType().ToString() + "|" + Trailer.PrefabIdx;
		}

		return base.GetCacheKey();
	}
}
