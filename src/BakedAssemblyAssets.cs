using System;

using UnityEngine;

/// <summary>
/// Serializable record of shared texture, mesh and material entries for baked assemblies.
/// </summary>
[Serializable]
public class BakedAssemblyAssets
{
	// Shared assets (textures and meshes)
	public string[] SharedTextures;
	public int SharedTexturesSize;
	public string[] SharedMeshes;
	public string[] SharedMaterials;
}
