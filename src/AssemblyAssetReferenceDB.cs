/*
 * Serialized records of which component uses which named asset. RestoreRefs reassigns them from a
 * name-to-object dictionary of the kind AddAssetsToDatabase fills, then logs the elapsed time.
 * Textures go onto materials by shader property name, materials into renderer slots, and meshes
 * onto filters and colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssemblyAssetReferenceDB : MonoBehaviour
{
	[Serializable]
	public class MeshReference
	{
		public MeshFilter meshFilter;
		public String assetName;
		
		public MeshReference() {}
	}
	
	[Serializable]
	public class CollisionMeshReference
	{
		public MeshCollider meshCollider;
		public String assetName;
		
		public CollisionMeshReference() {}
	}
	
	[Serializable]
	public class MaterialReference
	{
		public MeshRenderer renderer;
		public int materialIndex;
		public string assetName;
		
		public MaterialReference() {}
	}

	[Serializable]
	public class TextureReference
	{
		public Material material;
        public string constantName;
		public string assetName;
		
		public TextureReference() {}
	}
	
	public MeshReference[] MeshRefs;
	public MaterialReference[] MaterialRefs;
	public TextureReference[] TextureRefs;
	public CollisionMeshReference[] CollisionRefs;

	public void RestoreRefs(Dictionary<string, UnityEngine.Object> loadedAssets)
	{
		DateTime start = DateTime.Now;

		foreach (var tref in TextureRefs) {
            tref.material.SetTexture(tref.constantName, loadedAssets[tref.assetName] as Texture);
			
		}
		
		foreach (var mref in MaterialRefs) {
			// sharedMaterials returns a copy, so the slot is changed in that array and the array
			// is assigned back. A missing name throws from the indexer, and an asset of the wrong
			// type becomes null through as.
			Material[] ms = mref.renderer.sharedMaterials;
			ms[mref.materialIndex] = loadedAssets[mref.assetName] as Material;
			mref.renderer.sharedMaterials = ms;
		}
		
		foreach (var mref in MeshRefs) {
			mref.meshFilter.sharedMesh = loadedAssets[mref.assetName] as Mesh;
		}
		
		foreach (var mref in CollisionRefs) {
			mref.meshCollider.sharedMesh = loadedAssets[mref.assetName] as Mesh;
		}
		
		DMDebug.Log("Restored references to assets in {0}s", DateTime.Now.Subtract(start).TotalSeconds);
	}
}
