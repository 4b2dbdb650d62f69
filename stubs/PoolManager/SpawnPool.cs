// Stand-in for PoolManager's SpawnPool component (PathologicalGames): spawns and despawns pooled instances of prefabs.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	/// <summary>
	/// A pool of instances kept under this object's transform. Spawn reuses a despawned instance
	/// or makes a new one, places it, activates it and sends it OnSpawned; Despawn sends
	/// OnDespawned, puts it back under the pool and deactivates it.
	/// </summary>
	public sealed class SpawnPool : MonoBehaviour
	{
		public string poolName = "";

		/// <summary>Longest life of a particle instance before it is despawned.</summary>
		public float maxParticleDespawnTime = 60f;

		/// <summary>The prefabs of this pool by name.</summary>
		public readonly PrefabsDict prefabs = new PrefabsDict();

		readonly Dictionary<string, PrefabPool> pools = new Dictionary<string, PrefabPool>();

		/// <summary>The prefab pools by prefab name.</summary>
		public Dictionary<string, PrefabPool> prefabPools
		{
			get { return pools; }
		}

		/// <summary>Adds a prefab pool and preloads its instances. A prefab name already pooled is refused.</summary>
		public void CreatePrefabPool(PrefabPool prefabPool)
		{
			string prefabName = prefabPool.prefab.name;
			if (pools.ContainsKey(prefabName))
			{
				Debug.LogError("SpawnPool " + poolName + ": a prefab pool for " + prefabName + " already exists.");
				return;
			}
			pools[prefabName] = prefabPool;
			prefabs.Add(prefabName, prefabPool.prefab);

			int preload = prefabPool.preloadAmount;
			if (prefabPool.limitInstances)
			{
				preload = Mathf.Min(preload, prefabPool.limitAmount);
			}
			while (prefabPool.TotalCount < preload)
			{
				Transform instance = NewInstance(prefabPool, Vector3.zero, Quaternion.identity);
				instance.gameObject.SetActive(false);
				prefabPool.despawned.Add(instance);
			}
		}

		public Transform Spawn(Transform prefab)
		{
			return Spawn(prefab, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Spawns an instance of prefab at position and rotation (world), making its prefab pool
		/// first if there is none. Null when limitInstances refuses it.
		/// </summary>
		public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
		{
			PrefabPool prefabPool = FindPrefabPool(prefab.gameObject);
			if (prefabPool == null)
			{
				prefabPool = new PrefabPool(prefab);
				CreatePrefabPool(prefabPool);
			}
			prefabPool.Prune();

			Transform instance;
			if (prefabPool.despawned.Count > 0)
			{
				instance = prefabPool.despawned[0];
				prefabPool.despawned.RemoveAt(0);
			}
			else if (prefabPool.limitInstances && prefabPool.TotalCount >= prefabPool.limitAmount)
			{
				if (!prefabPool.limitFIFO || prefabPool.spawned.Count == 0)
				{
					return null;
				}
				instance = prefabPool.spawned[0];
				Despawn(instance);
				prefabPool.despawned.Remove(instance);
			}
			else
			{
				instance = NewInstance(prefabPool, position, rotation);
			}

			prefabPool.spawned.Add(instance);
			instance.parent = transform;
			instance.position = position;
			instance.rotation = rotation;
			instance.gameObject.SetActive(true);
			instance.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			return instance;
		}

		/// <summary>Returns a spawned instance to the pool; an instance not spawned here is logged and left.</summary>
		public void Despawn(Transform instance)
		{
			PrefabPool prefabPool = FindSpawner(instance);
			if (prefabPool == null)
			{
				Debug.LogError("SpawnPool " + poolName + ": " + (instance != null ? instance.name : "null") + " was not spawned by this pool.");
				return;
			}
			prefabPool.spawned.Remove(instance);
			prefabPool.despawned.Add(instance);
			instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
			instance.parent = transform;
			instance.gameObject.SetActive(false);
		}

		public bool IsSpawned(Transform instance)
		{
			return FindSpawner(instance) != null;
		}

		/// <summary>Despawns every spawned instance.</summary>
		public void DespawnAll()
		{
			foreach (PrefabPool prefabPool in pools.Values)
			{
				prefabPool.Prune();
				foreach (Transform instance in prefabPool.spawned.ToArray())
				{
					Despawn(instance);
				}
			}
		}

		/// <summary>Despawns the spawned instances whose GameObject is active; the others stay spawned.</summary>
		public void DespawnAllActive()
		{
			foreach (PrefabPool prefabPool in pools.Values)
			{
				prefabPool.Prune();
				foreach (Transform instance in prefabPool.spawned.ToArray())
				{
					if (instance.gameObject.activeSelf)
					{
						Despawn(instance);
					}
				}
			}
		}

		/// <summary>The number of spawned instances of prefab (0 when it has no prefab pool).</summary>
		public int GetSpawnedCount(GameObject prefab)
		{
			PrefabPool prefabPool = FindPrefabPool(prefab);
			if (prefabPool == null)
			{
				return 0;
			}
			prefabPool.Prune();
			return prefabPool.spawned.Count;
		}

		/// <summary>The number of despawned instances of prefab, ready to spawn (0 when it has no prefab pool).</summary>
		public int GetDespawnedCount(GameObject prefab)
		{
			PrefabPool prefabPool = FindPrefabPool(prefab);
			if (prefabPool == null)
			{
				return 0;
			}
			prefabPool.Prune();
			return prefabPool.despawned.Count;
		}

		/// <summary>
		/// The prefab of a pooled object: the prefab itself when given a pooled prefab, the prefab
		/// it was made from when given an instance; null otherwise.
		/// </summary>
		public GameObject GetPrefab(GameObject pooled)
		{
			if (pooled == null)
			{
				return null;
			}
			foreach (PrefabPool prefabPool in pools.Values)
			{
				if (prefabPool.prefab == pooled.transform
					|| prefabPool.spawned.Contains(pooled.transform)
					|| prefabPool.despawned.Contains(pooled.transform))
				{
					return prefabPool.prefab.gameObject;
				}
			}
			return null;
		}

		PrefabPool FindPrefabPool(GameObject prefab)
		{
			foreach (PrefabPool prefabPool in pools.Values)
			{
				if (prefabPool.prefab == prefab.transform)
				{
					return prefabPool;
				}
			}
			PrefabPool byName;
			pools.TryGetValue(prefab.name, out byName);
			return byName;
		}

		PrefabPool FindSpawner(Transform instance)
		{
			if (instance == null)
			{
				return null;
			}
			foreach (PrefabPool prefabPool in pools.Values)
			{
				if (prefabPool.spawned.Contains(instance))
				{
					return prefabPool;
				}
			}
			return null;
		}

		Transform NewInstance(PrefabPool prefabPool, Vector3 position, Quaternion rotation)
		{
			GameObject instance = (GameObject)Object.Instantiate(prefabPool.prefab.gameObject, position, rotation);
			instance.transform.parent = transform;
			return instance.transform;
		}

		void Update()
		{
			foreach (PrefabPool prefabPool in pools.Values)
			{
				if (!prefabPool.cullDespawned || prefabPool.despawned.Count == 0 || prefabPool.TotalCount <= prefabPool.cullAbove)
				{
					prefabPool.cullStart = -1f;
					continue;
				}
				if (prefabPool.cullStart < 0f)
				{
					prefabPool.cullStart = Time.time;
				}
				if (Time.time - prefabPool.cullStart < prefabPool.cullDelay)
				{
					continue;
				}
				int culled = 0;
				while (prefabPool.despawned.Count > 0 && prefabPool.TotalCount > prefabPool.cullAbove
					&& (prefabPool.cullMaxPerPass <= 0 || culled < prefabPool.cullMaxPerPass))
				{
					Transform instance = prefabPool.despawned[prefabPool.despawned.Count - 1];
					prefabPool.despawned.RemoveAt(prefabPool.despawned.Count - 1);
					Object.Destroy(instance.gameObject);
					culled++;
				}
				prefabPool.cullStart = Time.time;
			}
		}

		void OnDestroy()
		{
			PoolManager.Pools.Remove(this);
		}
	}
}
