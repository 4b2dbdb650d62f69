using System;
using UnityEngine;

/// <summary>
/// Marks a prefab built from other prefabs (an assembly: its art and design pieces). Until the
/// prefab is compiled, the nested prefabs are only referenced here and HierarchicalPrefabUtility
/// instantiates them under it; compiling bakes them into the prefab's own hierarchy.
/// </summary>
[AddComponentMenu("Welvidex/Level/Hierarchical Prefab Instance")]
public class HierarchicalPrefabInstance : MonoBehaviour
{
	[Serializable]
	public class NestedPrefab
	{
		public GameObject Prefab;
		public Vector3 LocalPosition = Vector3.zero;
		public Quaternion LocalRotation = Quaternion.identity;
	}

	/// <summary>The prefabs nested in this one, placed relative to it.</summary>
	public NestedPrefab[] NestedPrefabs = new NestedPrefab[0];

	/// <summary>Set when the nested prefabs have been baked into this prefab's hierarchy.</summary>
	public bool IsCompiled = false;

	/// <summary>Cleared for prefabs that only the level tools use.</summary>
	public bool CanBeInstantiatedAtRuntime = true;

	/// <summary>
	/// Compiled, with every nested prefab still there: a compiled prefab whose pieces went missing
	/// must be compiled again.
	/// </summary>
	public bool IsCompiledPrefabValid
	{
		get
		{
			if (!IsCompiled)
			{
				return false;
			}
			foreach (NestedPrefab nested in NestedPrefabs)
			{
				if (nested == null || nested.Prefab == null)
				{
					return false;
				}
			}
			return true;
		}
	}
}
