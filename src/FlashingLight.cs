/*
 * Sets the speed of a child Animation's default clip. When a completion flag is set, it waits out
 * one play of that clip and then deactivates, despawns to a named pool, or destroys the object.
 * Only the first set flag in that order takes effect.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Welvidex/Object/Lights/Flashing Light")]
public class FlashingLight : MonoBehaviour
{
	public bool DeactivateWhenComplete = false;
	public bool DestroyWhenComplete = false;
	public bool DespawnWhenComplete;
	public float AnimationRate = 1.0f;
	public string DespawnPoolName = string.Empty;
	
	public void Start()
	{
		// Patch animation rate
		Animation animation =
			GetComponentInChildren<Animation>();
		if(animation != null && animation.clip != null)
		{
			AnimationState state =
				animation[animation.clip.name];
			state.speed = AnimationRate;
		}
	}
	
	public void OnEnable()
	{
		if(DeactivateWhenComplete ||
			DestroyWhenComplete ||
			DespawnWhenComplete)
		{
			StartCoroutine("CheckIfAlive");
		}
	}
	
	private IEnumerator CheckIfAlive()
	{
		Animation animation =
			GetComponentInChildren<Animation>();
		AnimationState state =
			animation[animation.clip.name];
		// The real play time is the clip length divided by speed, so a 2 s clip at speed 0.5 waits
		// 4 s.
		float duration = state.length / state.speed;
	
		yield return new WaitForSeconds(duration);
		
		if(DeactivateWhenComplete)
		{
			gameObject.SetActive(false);
		}
		else if(DespawnWhenComplete)
		{
			SpawnPool pool = null;
			// The pool is looked up by name. An unknown name logs an error and leaves the object
			// active.
			if(PoolManager.Pools.TryGetValue(DespawnPoolName, out pool))
			{
				pool.Despawn(transform);
			}
			else
			{
				DMDebug.LogError("{0}: Failed to find SpawnPool {1}",
					name, DespawnPoolName);
			}
		}
		else if(DestroyWhenComplete)
		{
			Destroy(gameObject);
		}
	}
}
