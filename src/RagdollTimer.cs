/*
 * Runs the lifetime of a ragdoll's physics bodies. StartTimer wakes every rigidbody under the
 * object and records the start time. Update later puts the bodies to sleep after FreezeTime, and
 * after HideTime despawns or destroys the object once its renderer is off screen. Update also
 * applies an explosion requested through ScheduleExplosion, and switches body interpolation to
 * Extrapolate while the time scale is below 1. CustomDespawn parks the object and disables the
 * component, which stops Update until OnSwapToRagdoll re-enables it.
 */
using UnityEngine;

// Class for disabling ragdoll objects after a certain amount of time has passed.
[AddComponentMenu("Welvidex/Character/Ragdoll Timer")]
public class RagdollTimer : MonoBehaviour
{
	public float FreezeTime = 5f;
	public float HideTime = 10f;

	public bool IsTranquilized;

	private bool mIsActive;
	private float mStartTime;
	private RagdollPump mPumpToExplode;
	private float mPumpExplodeRequestTime;
	private Renderer mRenderer;

	public void StartTimer()
	{
		mIsActive = true;
		mStartTime = Time.time;
		SetRagdollSleep(this.transform, false);
	}

	void Awake()
	{
		mRenderer = GetComponentInChildren<Renderer>();
		// Timing also starts at creation, so a pooled ragdoll has a start time even before its
		// first swap.
		StartTimer();
	}

	public void ScheduleExplosion(RagdollPump pump)
	{
		mPumpToExplode = pump;
		mPumpExplodeRequestTime = Time.time;
	}

	// Called by RagdollPump
	public void OnSwapToRagdoll()
	{
		enabled = true;
		StartTimer();

		ChangeInterpolation(RigidbodyInterpolation.None);
	}

	// Disable script, move to "spawned-away" position, and force all rigidbodies to sleep
	public void CustomDespawn()
	{
		transform.position = CharacterSpawnPool.DespawnPosition;
		SetRagdollSleep(this.transform, true);
		enabled = false;
	}

	private bool slowmo = false;
	void Update()
	{
		// The strict comparison delays the explosion to a frame after the one that requested it.
		if (mPumpToExplode != null && Time.time > mPumpExplodeRequestTime)
		{
			mPumpToExplode.ApplyExplosionForce();
			mPumpToExplode = null;
			mPumpExplodeRequestTime = 0;
		}

		if (slowmo)
		{
			if (Time.timeScale >= 1)
			{
				slowmo = false;
				ChangeInterpolation(RigidbodyInterpolation.None);
			}
		}
		else
		{
			if (Time.timeScale < 1)
			{
				slowmo = true;
				ChangeInterpolation(RigidbodyInterpolation.Extrapolate);
			}
		}

		// Manage length of ragdoll presence
		float totalTime = Time.time - mStartTime;
		if (totalTime >= HideTime)
		{
			// A visible ragdoll is kept, and the check repeats each frame. Objects spawned from
			// the Ragdoll pool are parked; anything else is destroyed.
			if (mRenderer == null || !mRenderer.isVisible)
			{
				SpawnPool spawnPool = null;
				if (PoolManager.Pools.TryGetValue("Ragdoll", out spawnPool) && spawnPool.IsSpawned(transform))
				{
					CustomDespawn();		
				}
				else
				{
					Destroy(gameObject);
				}
				return;
			}
			// else draw anyway and then despawn next frame
		}

		// Put ragdoll to sleep
		if (mIsActive && totalTime > FreezeTime)
		{
			mIsActive = false;
			SetRagdollSleep(this.transform, true);
		}
	}

	private void SetRagdollSleep(Transform t, bool sleep)
	{
		Rigidbody rb = t.GetComponent<Rigidbody>();
		if (rb != null)
		{
			if (sleep)
			{
				rb.Sleep();
			}
			else
			{
				rb.WakeUp();
			}
		}

		foreach (Transform tChild in t)
		{
			SetRagdollSleep(tChild, sleep);
		}
	}

	private void ChangeInterpolation(RigidbodyInterpolation interpolation)
	{
		Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rb in rbs)
		{
			rb.interpolation = interpolation;
		}
	}
}
