/*
 * Links a baked assembly identifier to its baked prefab object.
 */
using UnityEngine;

public class BakedAssemblyPrefabReference : MonoBehaviour
{
    public string BakedIdentifier;
    public GameObject BakedPrefab = null;
}
