using UnityEngine;

/// <summary>
/// Instantiates prefabs that hold other prefabs (HierarchicalPrefabInstance).
/// </summary>
public static class HierarchicalPrefabUtility
{
	/// <summary>
	/// Instantiates the prefab at the position and rotation. When it is not compiled, its nested
	/// prefabs are instantiated under it (and theirs under them). Null for a missing prefab or one
	/// that cannot be instantiated at runtime.
	/// </summary>
	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			return null;
		}

		HierarchicalPrefabInstance hpi = prefab.GetComponent<HierarchicalPrefabInstance>();
		if (hpi != null && !hpi.CanBeInstantiatedAtRuntime)
		{
			DMDebug.LogError("Prefab {0} cannot be instantiated at runtime.", prefab.name);
			return null;
		}

		GameObject instance = (GameObject)Object.Instantiate(prefab, position, rotation);

		if (hpi != null && !hpi.IsCompiled)
		{
			foreach (HierarchicalPrefabInstance.NestedPrefab nested in hpi.NestedPrefabs)
			{
				if (nested == null || nested.Prefab == null)
				{
					continue;
				}

				GameObject child = Instantiate(nested.Prefab,
				                               instance.transform.TransformPoint(nested.LocalPosition),
				                               rotation * nested.LocalRotation);
				if (child != null)
				{
					child.transform.parent = instance.transform;
				}
			}
		}

		return instance;
	}
}
