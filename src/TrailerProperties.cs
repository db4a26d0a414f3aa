/*
 * Holds an ID, a prefab array and a settable data index.
 */
using UnityEngine;

public class TrailerProperties : MonoBehaviour
{
	public int ID;
	public GameObject[] Prefab;
	private int _dataIdx;

	public int DataIdx
	{
		get
		{
			return _dataIdx;
		}
		set
		{
			_dataIdx = value;
		}
	}

}
