/*
 * Holds push strength and a layer mask; Start does nothing.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Character/PushBodies")]
public class PushBodies : MonoBehaviour {
	
	public float pushPower = 5.0F;
	public LayerMask pushLayers = -1;
	
	// Use this for initialization
	void Start () {
	}
}
