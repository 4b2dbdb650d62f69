using System.Collections;
using UnityEngine;

/// <summary>
/// Loads and places the assemblies of a procedural level, a few at a time, for the
/// ProceduralLevelManager (ResourcesAssetLoader reads them from Resources).
/// </summary>
public interface ProceduralAssetLoader
{
	/// <summary>Queues one variant of a baked assembly to load at a world location.</summary>
	void AddAssembly(string bakedIdentifier, string variantName, Vector3 location);

	/// <summary>True while the Update coroutine runs.</summary>
	bool IsUpdating();

	/// <summary>Loads the queued assemblies; run as a coroutine on the host.</summary>
	IEnumerator Update(MonoBehaviour coroutineHost);

	/// <summary>Reports one assembly finished since the last call, with its queue index.</summary>
	bool HasAssemblyCompleted(out string assembly, out int index);

	/// <summary>The assembly being loaded, null when none.</summary>
	string CurrentAssembly();

	bool IsLoadComplete();

	string GetLoadStatusDescription();

	/// <summary>0 to 1.</summary>
	float GetLoadProgress();

	/// <summary>Makes the objects of one assembly variant at once, at a location.</summary>
	GameObject InstantiatePrefabs(string bakedIdentifier, string variantName, Vector3 location);
}
