/*
 * Names a level and the material swaps it uses. Foldout is unserialized UI state.
 */
using UnityEngine;

[System.Serializable]
public class IWLevelMaterial {
	public string LevelName;
	public IWMaterialSwap[] Swap;
	private bool _foldout = false;
	public bool Foldout {
		get { return _foldout; } set {_foldout = value; }
	}
}
