/*
 * Pairs a base material with the material that replaces it.
 */
using UnityEngine;

[System.Serializable]
public class IWMaterialSwap {
	public Material Base;
	public Material Override;
}
