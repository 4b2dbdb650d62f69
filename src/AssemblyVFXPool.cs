/*
 * Sizes the "AssemblyVFX" pool from the particle systems found in assemblies. In play mode,
 * CountVFX counts ParticleSystemProperties under each root by prefab reference, and keeps the
 * largest count seen in any single root on a shared AssemblyVFXPoolInstance, created on demand.
 * InitializePools preloads each prefab at twice that maximum and then destroys the counter
 * component. Spawn, Despawn and IsSpawned all use that pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AssemblyVFXPoolInstance : MonoBehaviour
{
	/// <summary>
	/// Holds the largest count for each prefab found under any single root, not a sum across roots.
	/// </summary>
	public Dictionary<GameObject, int> GlobalCounts = new Dictionary<GameObject, int>();

	public void OnDestroy()
	{
		GlobalCounts.Clear();
		GlobalCounts = null;
	}
}

public class AssemblyVFXPool : VFXPool
{
	// Use the assembly name for the pool name, just to keep things simple
	public const string PoolName = "AssemblyVFX";

	public static AssemblyVFXPoolInstance Instance;

	public static void CountVFX(GameObject root)
	{
		if (!Application.isPlaying)
			return;

		if(Instance == null)
		{
			Instance = new GameObject("Assembly VFX Pool Counts", typeof(AssemblyVFXPoolInstance)).GetComponent<AssemblyVFXPoolInstance>();
		}

		ParticleSystemProperties[] particleSystems = DMGameObject.FindComponentsInChildren<ParticleSystemProperties>(root);
		Dictionary<GameObject, int> instanceCounts = new Dictionary<GameObject, int>();

		foreach (ParticleSystemProperties particleProperties in particleSystems)
		{
			if (particleProperties.PropertyData == null ||
				particleProperties.PropertyData.PrefabRef == null)
			{
				continue;
			}

			if (!instanceCounts.ContainsKey(particleProperties.PropertyData.PrefabRef))
			{
				instanceCounts.Add(particleProperties.PropertyData.PrefabRef, 0);
			}

			if (!Instance.GlobalCounts.ContainsKey(particleProperties.PropertyData.PrefabRef))
			{
				// Every counted prefab gets a global entry, so the lookup in the next loop always
				// finds one.
				Instance.GlobalCounts.Add(particleProperties.PropertyData.PrefabRef, 0);
			}

			instanceCounts[particleProperties.PropertyData.PrefabRef]++;
		}

		// Example: roots holding 3, then 5, then 2 of one prefab leave 5 stored.
		foreach (GameObject particleSystemPrefab in instanceCounts.Keys)
		{
			if (Instance.GlobalCounts[particleSystemPrefab] < instanceCounts[particleSystemPrefab])
			{
				Instance.GlobalCounts[particleSystemPrefab] = instanceCounts[particleSystemPrefab];
			}
		}
	}

	public static void InitializePools()
	{
		if (Instance != null)
		{
			if (Application.isPlaying)
			{
				foreach (KeyValuePair<GameObject, int> particleSystemCount in Instance.GlobalCounts)
				{
					GameObject prefab = particleSystemCount.Key;

					// Doubles the maximum; a stored 5 preloads 10 and culls above 10. A count of
					// zero creates no pool.
					int particleCount = particleSystemCount.Value * 2;
					if (particleCount > 0)
					{
						InitPool(prefab, particleCount, particleCount);
					}
				}

				// Removes only the component, not its GameObject; in play mode the removal happens
				// after the current frame.
				UnityEngine.Object.Destroy(Instance);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(Instance);
			}
		}
	}

	public static void InitPool(GameObject prefab, int preloadAmount, int cullAbove, PoolLimitType limitType = PoolLimitType.FIFOLimit)
	{
		InitPool(PoolName, prefab, preloadAmount, cullAbove, limitType);

		SpawnPool pool = GetPool(PoolName);
		pool.maxParticleDespawnTime = -1;
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		SpawnPool pool = GetPool(PoolName);
		Transform prefabInstance;
		GameObject instance = null;

		// Looks up the template by prefab name. If the pool holds a different object with that
		// name, that object is spawned instead. The method returns null for a null or unpooled
		// prefab.
		if (prefab != null && pool.prefabs.TryGetValue(prefab.name, out prefabInstance))
		{
			// make sure we're using the correct instance as our template
			if (prefab.transform != prefabInstance)
			{
				prefab = prefabInstance.gameObject;
			}

			instance = Spawn(PoolName, prefab, position, rotation);
		}

		return instance;
	}

	public static void Despawn(GameObject obj)
	{
		// Objects this pool didn't spawn are ignored.
		if (IsSpawned(obj))
		{
			Despawn(PoolName, obj);
		}
	}

	public static bool IsSpawned(GameObject obj)
	{
		SpawnPool pool = GetPool(PoolName);
		// Returns false for a null object or a missing pool.
		return (obj != null && pool != null && pool.IsSpawned(obj.transform));
	}
}
