/*
 * Loads assets through Resources and creates GameObjects either from per-layer PoolManager spawn
 * pools or with a plain Object.Instantiate. Every public Instantiate overload funnels into a
 * private four-argument form, and the GameObject form registers the prefab with its layer's pool
 * before spawning. When pooling is off or no pooled transform comes back, it falls back to an
 * unpooled copy. Pools are keyed by the prefab's layer and cached in a static dictionary, so
 * Destroy finds the spawning pool by looking up the object's layer. ClearPools empties only that
 * cache, not PoolManager.Pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DMResources
{
	private const string SPAWN_POOL_NAME = "DMResources";

	/// <summary>
	/// Maps a layer index to its spawn pool; filled lazily by GetSpawnPool and emptied by
	/// ClearPools.
	/// </summary>
	private static Dictionary<int, SpawnPool> _spawnPools = new Dictionary<int, SpawnPool>();

	public static UnityEngine.Object Load(string path)
	{
		return DMResources.Load(path, null);
	}

	/// <summary>
	/// A null type falls back to the untyped Resources.Load.
	/// </summary>
	public static UnityEngine.Object Load(string path, Type type)
	{
		if (type != null)
		{
			return Resources.Load(path, type);
		}
		return Resources.Load(path);
	}

	/// <summary>
	/// On a cache miss it reuses a PoolManager pool that already has the derived name, such as one
	/// left behind after ClearPools, so rebuilding the cache never creates a second pool for the
	/// same layer.
	/// </summary>
	private static SpawnPool GetSpawnPool(int layer)
	{
		if (!DMResources._spawnPools.ContainsKey(layer))
		{
			string text = "DMResources_" + LayerMask.LayerToName(layer);
			SpawnPool spawnPool = null;
			if (PoolManager.Pools.ContainsKey(text))
			{
				spawnPool = PoolManager.Pools[text];
			}
			else
			{
				spawnPool = PoolManager.Pools.Create(text);
				// A newly created pool is put on the same layer as the objects it will hold.
				spawnPool.gameObject.layer = layer;
			}
			DMResources._spawnPools[layer] = spawnPool;
		}
		return DMResources._spawnPools[layer];
	}

	public static GameObject Instantiate(string path)
	{
		return DMResources.Instantiate(path, true, 0, 0);
	}

	public static GameObject Instantiate(string path, bool pool)
	{
		return DMResources.Instantiate(path, pool, 0, 0);
	}

	public static GameObject Instantiate(string path, int preloadAmount)
	{
		return DMResources.Instantiate(path, true, preloadAmount, 0);
	}

	public static GameObject Instantiate(string path, int preloadAmount, int limitAmount)
	{
		return DMResources.Instantiate(path, true, preloadAmount, limitAmount);
	}

	/// <summary>
	/// Returns null when the path does not load as a GameObject; the pool, preload and limit values
	/// pass through unchanged.
	/// </summary>
	private static GameObject Instantiate(string path, bool pool, int preloadAmount, int limitAmount)
	{
		GameObject gameObject = null;
		gameObject = (Resources.Load(path, typeof(GameObject)) as GameObject);
		if (gameObject)
		{
			return DMResources.Instantiate(gameObject, pool, preloadAmount, limitAmount);
		}
		return null;
	}

	public static GameObject Instantiate(GameObject prefab)
	{
		return DMResources.Instantiate(prefab, true, 0, 0);
	}

	public static GameObject Instantiate(GameObject prefab, bool pool)
	{
		return DMResources.Instantiate(prefab, pool, 0, 0);
	}

	public static GameObject Instantiate(GameObject prefab, int preloadAmount)
	{
		return DMResources.Instantiate(prefab, true, preloadAmount, 0);
	}

	public static GameObject Instantiate(GameObject prefab, int preloadAmount, int limitAmount)
	{
		return DMResources.Instantiate(prefab, true, preloadAmount, limitAmount);
	}

	/// <summary>
	/// In the pooled path it makes sure a prefab pool exists, spawns from it, and copies the
	/// prefab's local position, rotation, scale and layer onto the result so the spawned object
	/// matches the prefab. If pool is false or the spawn yields nothing, a new unpooled copy is
	/// returned instead.
	/// </summary>
	private static GameObject Instantiate(GameObject prefab, bool pool, int preloadAmount, int limitAmount)
	{
		if (pool)
		{
			DMResources.PoolPrefab(prefab, preloadAmount, limitAmount);
			SpawnPool spawnPool = DMResources.GetSpawnPool(prefab.layer);
			if (spawnPool != null)
			{
				Transform transform = spawnPool.Spawn(prefab.transform);
				if (transform)
				{
					transform.localPosition = prefab.transform.localPosition;
					transform.localRotation = prefab.transform.localRotation;
					transform.localScale = prefab.transform.localScale;
					transform.gameObject.layer = prefab.gameObject.layer;
					return transform.gameObject;
				}
			}
		}
		return UnityEngine.Object.Instantiate(prefab) as GameObject;
	}

	public static void Destroy(Component component)
	{
		if (component != null)
		{
			DMResources.Destroy(component.gameObject);
		}
		else
		{
			UnityEngine.Debug.LogWarning("Attempting to destroy a null object!");
		}
	}

	/// <summary>
	/// Inactive objects are ignored. An active object is despawned if its layer's pool reports it
	/// as spawned, otherwise it is destroyed, so the object must still be on the layer it was
	/// spawned with for the lookup to reach its pool.
	/// </summary>
	public static void Destroy(GameObject pooled)
	{
		if (pooled != null)
		{
			if (pooled.activeSelf)
			{
				SpawnPool spawnPool = DMResources.GetSpawnPool(pooled.layer);
				if (spawnPool != null && spawnPool.IsSpawned(pooled.transform))
				{
					spawnPool.Despawn(pooled.transform);
				}
				else
				{
					UnityEngine.Object.Destroy(pooled);
				}
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Attempting to destroy a null object!");
		}
	}

	public static void PoolPrefab(GameObject prefab)
	{
		DMResources.PoolPrefab(prefab, 0, 0);
	}

	public static void PoolPrefab(GameObject prefab, int preloadAmount)
	{
		DMResources.PoolPrefab(prefab, preloadAmount, 0);
	}

	/// <summary>
	/// Does nothing if the layer's pool already knows this prefab, so preload and limit values only
	/// take effect on the first registration. cullAbove is the larger of preloadAmount and 40, e.g.
	/// a preload of 10 gives 40 and a preload of 60 gives 60. A limitAmount of 0 or less turns
	/// instance limiting off.
	/// </summary>
	public static void PoolPrefab(GameObject prefab, int preloadAmount, int limitAmount)
	{
		SpawnPool spawnPool = DMResources.GetSpawnPool(prefab.layer);
		if (spawnPool != null && spawnPool.GetPrefab(prefab) == null)
		{
			PrefabPool prefabPool = new PrefabPool(prefab.transform);
			prefabPool.preloadAmount = preloadAmount;
			prefabPool.cullDespawned = true;
			prefabPool.cullAbove = Mathf.Max(preloadAmount, 40);
			prefabPool.cullDelay = 5;
			prefabPool.cullMaxPerPass = 5;
			prefabPool.limitInstances = (limitAmount > 0);
			prefabPool.limitAmount = limitAmount;
			spawnPool.CreatePrefabPool(prefabPool);
		}
	}

	/// <summary>
	/// Only forgets cached references; the next GetSpawnPool call finds the same pools again by
	/// name.
	/// </summary>
	public static void ClearPools()
	{
		DMResources._spawnPools.Clear();
	}

	public static void DumpObjectList()
	{
	}
}
