/*
 * Attaches assembly metadata to a game object.
 */
using UnityEngine;

public class AssemblyInstance : MonoBehaviour
{
	public AssemblyMetadata Assembly;
}
