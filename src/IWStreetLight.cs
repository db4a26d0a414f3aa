/*
 * Switches every child Light on or off to match the climate's night flag, checked only when the
 * object is enabled.
 */
using UnityEngine;

public class IWStreetLight : IWAsset
{
	void OnEnable()
	{
		if (IWClimate.Instance)
		{
			foreach (Light l in GetComponentsInChildren<Light>())
			{
				l.enabled = IWClimate.Instance.Night;
			}
		}
	}
}
