/*
 * Stores a single flag, OppositeSide, saved as a one-element int list, where 0 reads back as false
 * and any other value as true.
 */
using UnityEngine;
using System.Collections;

public class IWCustomStop : IWAsset
{
	public bool OppositeSide = false;

	public override object SerializeCustom()
	{
		return new System.Collections.Generic.List<int>() { OppositeSide ? 1 : 0 };
	}

	public override void DeSerializeCustom(object custom)
	{
		System.Collections.IList lst = custom as System.Collections.IList;

		if (lst != null)
		{
			OppositeSide = (System.Convert.ToInt32(lst[0]) == 0) ? false : true;
		}
	}
}
