/*
 * Records an assembly's identifiers, baked state and baked resource data.
 */
using UnityEngine;

public class BakedAssemblyMarker : MonoBehaviour
{

	public string Identifier;
    public string BakedIdentifier;
	public bool IsBaked;
    public BakedAssemblyResources BakedData;

}
