using UnityEngine;
using PathologicalGames;

/// <summary>
/// Named spawn pools for effects and props. The subclasses (GunVFXPool, DamageVFXPool,
/// AssemblyVFXPool, PropPool) each wrap one pool name.
/// </summary>
public class VFXPool
{
	/// <summary>
	/// Adds a prefab to the named pool, making the pool when it does not exist. A prefab already
	/// pooled there keeps its first limits. The limit type maps onto the prefab pool as
	/// CharacterSpawnPool does: Hard and FIFO cap the instances at cullAbove.
	/// </summary>
	public static void InitPool(string poolName, GameObject prefab, int preloadAmount, int cullAbove, PoolLimitType limitType)
	{
		if (prefab == null)
		{
			return;
		}

		SpawnPool pool = GetOrCreatePool(poolName);
		if (pool.prefabs.ContainsKey(prefab.name))
		{
			return;
		}

		PrefabPool prefabPool = new PrefabPool(prefab.transform);
		prefabPool.preloadAmount = preloadAmount;
		prefabPool.cullAbove = cullAbove;
		prefabPool.cullDespawned = true;
		prefabPool.cullDelay = 1;

		if (limitType == PoolLimitType.HardLimit)
		{
			prefabPool.limitAmount = cullAbove;
			prefabPool.limitInstances = true;
		}
		else if (limitType == PoolLimitType.FIFOLimit)
		{
			prefabPool.limitAmount = cullAbove;
			prefabPool.limitInstances = true;
			prefabPool.limitFIFO = true;
		}

		pool.CreatePrefabPool(prefabPool);
	}

	/// <summary>
	/// Spawns an instance of the prefab from the named pool (a prefab not yet pooled gets a pool
	/// with the default limits). Null when the prefab is null or the pool's hard limit refuses it.
	/// </summary>
	public static GameObject Spawn(string poolName, GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			return null;
		}

		Transform instance = GetOrCreatePool(poolName).Spawn(prefab.transform, position, rotation);
		return (instance != null) ? instance.gameObject : null;
	}

	/// <summary>
	/// Returns an instance to the named pool. An object the pool did not spawn is destroyed.
	/// </summary>
	public static void Despawn(string poolName, GameObject obj)
	{
		if (obj == null)
		{
			return;
		}

		SpawnPool pool = GetPool(poolName);
		if (pool != null && pool.IsSpawned(obj.transform))
		{
			pool.Despawn(obj.transform);
		}
		else
		{
			Object.Destroy(obj);
		}
	}

	/// <summary>The named pool, null when it was never made (or was destroyed).</summary>
	public static SpawnPool GetPool(string poolName)
	{
		SpawnPool pool = null;
		PoolManager.Pools.TryGetValue(poolName, out pool);
		return pool;
	}

	private static SpawnPool GetOrCreatePool(string poolName)
	{
		SpawnPool pool = GetPool(poolName);
		if (pool == null)
		{
			pool = PoolManager.Pools.Create(poolName);
		}
		return pool;
	}
}
