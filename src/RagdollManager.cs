/*
 * Manages ragdolls through static calls. It creates one "Ragdoll" SpawnPool on demand at the
 * despawn position, keeps one capped prefab pool per prefab name, and tracks pumps so DespawnAll
 * can despawn each of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class RagdollManager
{
	public const string RagdollPoolName = "Ragdoll";

	public static List<RagdollPump> AllRagdollPumps = new List<RagdollPump>();

	public static void InitPool(GameObject ragdollPrefab, int count)
	{
		if (ragdollPrefab != null)
		{
			SpawnPool sp = null;
			if (!PoolManager.Pools.TryGetValue(RagdollPoolName, out sp))
			{
				sp = PoolManager.Pools.Create(RagdollPoolName);
				sp.transform.position = CharacterSpawnPool.DespawnPosition;
			}

			if (sp != null)
			{
				// A repeat call with the same prefab name keeps the first count.
				if (!sp.prefabs.ContainsKey(ragdollPrefab.name))
				{
					PrefabPool pool = new PrefabPool(ragdollPrefab.transform);
					pool.preloadAmount = count;
					// Preload, cull level and instance limit all equal count, and limitFIFO is set
					// alongside the limit.
					pool.cullAbove = count;
					pool.cullDespawned = true;
					pool.cullDelay = 1;
					pool.limitInstances = true;
					pool.limitAmount = count;
					pool.limitFIFO = true;

					sp.CreatePrefabPool(pool);
				}
			}
		}
	}

	public static void DespawnAll()
	{
		for (int i = 0; i < AllRagdollPumps.Count; ++i)
		{
			RagdollPump rp = AllRagdollPumps[i];
			if (rp != null)
			{
				rp.DespawnRagdoll();
			}
		}
	}

	public static void DestroyPool()
	{
		SpawnPool sp = null;
		if (PoolManager.Pools.TryGetValue(RagdollPoolName, out sp))
		{
			// Destroys the pool object; a later InitPool creates it again.
			sp.DespawnAll();

			GameObject.Destroy(sp.gameObject);
		}
	}

	public static RagdollPump NewRagdoll(Character character, string rootTransform)
	{
		RagdollPump rp = new RagdollPump(character, rootTransform);
		return rp;
	}

	// sets up a ragdoll to take over one that is going to be killed via CSDead
	public static RagdollPump PrepareToSwap(Character character, float startTime, float velocityScale)
	{
		// Uses the pump already held by the character.
		RagdollPump rp = character.RagdollPump;
		rp.PrepareToSwap(startTime, velocityScale);
		return rp;
	}
}
