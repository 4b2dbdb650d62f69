// Stand-in for PoolManager's PrefabsDict (PathologicalGames): a spawn pool's prefabs by name.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	/// <summary>
	/// Prefab transforms by name; SpawnPool adds one per prefab pool it creates.
	/// </summary>
	public class PrefabsDict
	{
		readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();

		public bool ContainsKey(string prefabName)
		{
			return prefabs.ContainsKey(prefabName);
		}

		public bool TryGetValue(string prefabName, out Transform prefab)
		{
			return prefabs.TryGetValue(prefabName, out prefab);
		}

		internal void Add(string prefabName, Transform prefab)
		{
			prefabs[prefabName] = prefab;
		}
	}
}
