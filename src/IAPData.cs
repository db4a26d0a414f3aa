/*
 * Plain data component with two public integer arrays, Vehicles and Items, and no behavior.
 */
using UnityEngine;

public class IAPData : MonoBehaviour
{
    public int[] Vehicles;
    public int[] Items;
}
