// Stand-in for PoolManager's PoolManager and SpawnPoolsDict (PathologicalGames): the registry of spawn pools by name.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	/// <summary>
	/// The spawn pools by name. A pool leaves it when its GameObject is destroyed; a destroyed
	/// pool still listed counts as absent.
	/// </summary>
	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		/// <summary>Makes a GameObject "&lt;poolName&gt;Pool" with a SpawnPool and lists it under poolName.</summary>
		public SpawnPool Create(string poolName)
		{
			GameObject owner = new GameObject(poolName + "Pool");
			SpawnPool pool = owner.AddComponent<SpawnPool>();
			pool.poolName = poolName;
			pools[poolName] = pool;
			return pool;
		}

		public bool ContainsKey(string poolName)
		{
			SpawnPool pool;
			return TryGetValue(poolName, out pool);
		}

		public bool TryGetValue(string poolName, out SpawnPool pool)
		{
			if (pools.TryGetValue(poolName, out pool))
			{
				if (pool != null)
				{
					return true;
				}
				pools.Remove(poolName);
			}
			pool = null;
			return false;
		}

		public SpawnPool this[string poolName]
		{
			get
			{
				SpawnPool pool;
				if (!TryGetValue(poolName, out pool))
				{
					throw new KeyNotFoundException("No SpawnPool named " + poolName);
				}
				return pool;
			}
		}

		internal void Remove(SpawnPool pool)
		{
			SpawnPool listed;
			if (pool.poolName != null && pools.TryGetValue(pool.poolName, out listed) && ReferenceEquals(listed, pool))
			{
				pools.Remove(pool.poolName);
			}
		}
	}
}
