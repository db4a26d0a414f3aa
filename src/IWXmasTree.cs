/*
 * Cycles one material slot of LightsRenderer through Mats, moving to the next entry every
 * CycleTime seconds.
 */
using UnityEngine;

public class IWXmasTree : IWAsset
{
	public Renderer LightsRenderer;
	public Material[] Mats;
	public int MaterialSlot;
	public float CycleTime = 1;

	private int _midx = 0;
	private float _changeTime;

	public void Start()
	{
		_changeTime = Time.time + CycleTime;
	}

	public void Update()
	{
		if (Time.time > _changeTime)
		{
			_changeTime = Time.time + CycleTime;

			++_midx;
			// Wraps the index; with three materials it goes 1, 2, 0, 1, and so on.
			_midx = _midx % Mats.Length;

			// sharedMaterials returns a copy of the array, so the changed array must be assigned
			// back to take effect.
			Material[] mats = LightsRenderer.sharedMaterials;

			mats[MaterialSlot] = Mats[_midx];
			LightsRenderer.sharedMaterials = mats;
		}
	}
}
