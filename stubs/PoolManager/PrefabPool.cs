// Stand-in for PoolManager's PrefabPool (PathologicalGames): the instances of one prefab in a spawn pool and their limits.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	/// <summary>
	/// The instances of one prefab. preloadAmount instances are made (inactive) when the pool is
	/// created. With limitInstances no more than limitAmount instances exist: a spawn past it is
	/// refused, or with limitFIFO takes the oldest spawned instance. With cullDespawned, while more
	/// than cullAbove instances exist, despawned ones are destroyed, up to cullMaxPerPass every
	/// cullDelay seconds.
	/// </summary>
	public class PrefabPool
	{
		public Transform prefab;
		public int preloadAmount = 1;
		public bool limitInstances;
		public int limitAmount = 100;
		public bool limitFIFO;
		public bool cullDespawned;
		public int cullAbove = 50;
		public int cullDelay = 60;
		public int cullMaxPerPass = 5;

		/// <summary>Spawned instances, oldest first.</summary>
		internal readonly List<Transform> spawned = new List<Transform>();
		internal readonly List<Transform> despawned = new List<Transform>();
		internal float cullStart = -1f;

		public PrefabPool(Transform prefab)
		{
			this.prefab = prefab;
		}

		internal int TotalCount
		{
			get
			{
				Prune();
				return spawned.Count + despawned.Count;
			}
		}

		/// <summary>Forgets instances destroyed from outside the pool.</summary>
		internal void Prune()
		{
			spawned.RemoveAll(t => t == null);
			despawned.RemoveAll(t => t == null);
		}
	}
}
