/*
 * Holds one untyped object reference on a game object.
 */
using UnityEngine;

public class BakeMeshPartitionReference : MonoBehaviour
{
	public object HackReference;
}
