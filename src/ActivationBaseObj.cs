/*
 * Base component holding activation volumes that subclasses link to other objects.
 */
using UnityEngine;

public class ActivationBaseObj : MonoBehaviour
{
	public ActivationVolume[] ChildVolumes;
}
