/*
 * Fixes VFXPool's static calls to the "Props" pool with a FIFO limit; a null prefab is ignored.
 */
using UnityEngine;

public class PropPool : VFXPool
{
	public const string PoolName = "Props";
	public const int DefaultPreload = 4;
	public const int DefaultCull = 4;

	public static void InitPool(GameObject prefab, int preloadAmount, int cullAbove)
	{
		if (prefab != null)
		{
			VFXPool.InitPool(PoolName, prefab, preloadAmount, cullAbove, PoolLimitType.FIFOLimit);
		}
	}

	public static void InitPool(GameObject prefab)
	{
		InitPool(prefab, DefaultPreload, DefaultCull);
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		GameObject result = VFXPool.Spawn(PoolName, prefab, position, rotation);
		return result;
	}

	public static void Despawn(GameObject obj)
	{
		VFXPool.Despawn(PoolName, obj);
	}

	/// <summary>
	/// Checks by prefab name, so different prefabs with the same name count as pooled.
	/// </summary>
	public static bool IsPooledPrefab(GameObject prefab)
	{
		SpawnPool pool = GetPool();
		return (pool != null && pool.prefabPools.ContainsKey(prefab.name));
	}

	public static bool IsSpawnedInstance(GameObject obj)
	{
		SpawnPool pool = GetPool();
		return (pool != null && pool.IsSpawned(obj.transform));
	}

	public static SpawnPool GetPool()
	{
		return VFXPool.GetPool(PoolName);
	}
}
