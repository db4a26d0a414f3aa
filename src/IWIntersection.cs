/*
 * An intersection cell that holds one arrow object per route through it, covering each of the
 * twelve ordered pairs of different sides. ShowDirectionArrow shows the arrow for a given entry
 * and exit side and hides the arrow it showed before.
 */
using UnityEngine;

public class IWIntersection : IWCell {
	[SerializeField]
	[HideInInspector]
	public GameObject N2S;
	[SerializeField]
	[HideInInspector]
    public GameObject S2N;
	[SerializeField]
	[HideInInspector]
    public GameObject E2W;
	[SerializeField]
	[HideInInspector]
    public GameObject W2E;
	[SerializeField]
	[HideInInspector]
    public GameObject N2E;
	[SerializeField]
	[HideInInspector]
    public GameObject N2W;
	[SerializeField]
	[HideInInspector]
    public GameObject S2W;
	[SerializeField]
	[HideInInspector]
    public GameObject S2E;
	[SerializeField]
	[HideInInspector]
    public GameObject E2N;
	[SerializeField]
	[HideInInspector]
    public GameObject E2S;
	[SerializeField]
	[HideInInspector]
    public GameObject W2N;
	[SerializeField]
	[HideInInspector]
    public GameObject W2S;
    [HideInInspector]
    public bool ArrowsFoldout = false;

	public override void ShowDirectionArrow (IWDirection cellentry, IWDirection cellexit)	{
		GameObject a = null;
		// Same-side pairs match nothing. At most one test can match, since every pair is
		// different.
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth) a = N2S;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest) a = N2W;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast) a = N2E;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth) a = S2N;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest) a = S2W;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast) a = S2E;
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth) a = E2S;
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest) a = E2W;
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth) a = E2N;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth) a = W2S;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth) a = W2N;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast) a = W2E;
		// If no pair matches, or its arrow is unassigned, the arrow shown before stays visible.
		if (a != null) {
			if (_activeDirectionArrow) _activeDirectionArrow.SetActive(false);
			a.SetActive(true);
			_activeDirectionArrow = a;
		}
	}
}
