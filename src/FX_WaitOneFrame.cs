/*
 * On each enable, turns off emission on all child particle systems, then one frame later turns it
 * back on and plays them; existing particles are not cleared.
 */
using UnityEngine;
using System.Collections;

public class FX_WaitOneFrame : MonoBehaviour {

	ParticleSystem [] systems;
	
	void Awake()
	{
		systems = GetComponentsInChildren<ParticleSystem>();
	}

	void OnEnable()
	{
		foreach (ParticleSystem system in systems)
		{
			system.enableEmission = false;
		}
		StartCoroutine("WaitFrame");
	}
	
	System.Collections.IEnumerator WaitFrame()
	{
		yield return null;
		foreach (ParticleSystem ps in systems)
		{
			ps.enableEmission = true;
			ps.Play(true);
		}
	}
}
