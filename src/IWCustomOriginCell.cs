/*
 * Makes a cell report the assigned CellOrigin transform as its Origin.
 */
using UnityEngine;

public class IWCustomOriginCell : IWCell {
	public Transform CellOrigin;

	protected override Transform Origin {
		get { return CellOrigin; }
	}
}
