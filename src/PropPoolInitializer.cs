using System.Collections.Generic;
using UnityEngine;

public class PropPoolInitializer : MonoBehaviour
{
	public List<GameObject> PropPrefabs = new List<GameObject>();

	/// <summary>
	/// Runs in Awake, before any Start in the scene; null entries are skipped and every prefab gets
	/// the default counts.
	/// </summary>
	private void Awake()
	{
		for (int i = 0; i < PropPrefabs.Count; ++i)
		{
			// these get spawned all at once for a level, be less relaxed about
			// initial count and cull counts.
			GameObject prefab = PropPrefabs[i];
			if (prefab != null)
			{
				PropPool.InitPool(prefab);
			}
		}
	}
}
