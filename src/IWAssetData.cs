using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One asset placed in a map cell, saved as the list [asset prefab index, x, y, z, y rotation,
/// custom]; position and rotation are local to the cell, custom is what IWAsset.SerializeCustom
/// returned (or null).
/// </summary>
public class IWAssetData
{
    public int prefab;
    public Vector3 position;
    public float rotation;
    public object custom;

    public IList Data
    {
        get
        {
            return new List<object> { prefab, position.x, position.y, position.z, rotation, custom };
        }
        set
        {
            prefab = Convert.ToInt32(value[0]);
            position = new Vector3(Convert.ToSingle(value[1]), Convert.ToSingle(value[2]), Convert.ToSingle(value[3]));
            rotation = Convert.ToSingle(value[4]);
            custom = (value.Count > 5) ? value[5] : null;
        }
    }
}
