/*
 * On each enable, halts and clears every child particle system, waits frameCount frames, then
 * re-enables emission and plays them.
 */
using UnityEngine;
using System.Collections;

public class FX_WaitNFrame : MonoBehaviour {

	public int frameCount = 2;
	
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
			system.Clear(true);
		}
		StartCoroutine("WaitFrame");
	}
	
	System.Collections.IEnumerator WaitFrame()
	{
		// With frameCount 0 or less, playback resumes in the same frame.
		int f = frameCount;
		while (f > 0)
		{
			yield return null;
			f--;
		}
		foreach (ParticleSystem ps in systems)
		{
			ps.enableEmission = true;
			ps.Play(true);
		}
	}
}
