/*
 * Pairs parallel asset and name arrays into a dictionary, either object-to-name or name-to-object.
 * Only meshes, materials and textures are paired; shaders and others are left out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssemblyAssetGlue : MonoBehaviour {
	public Texture[] textures;
	public string[] textureNames;
	
	public Mesh[] meshes;
	public string[] meshNames;
	
	public Material[] materials;
	public string[] materialNames;

    public Shader[] shaders;

	public UnityEngine.Object[] others;
	public string[] otherNames;

	public Dictionary<UnityEngine.Object, string> GetAssetReferences()
	{
		Dictionary<UnityEngine.Object, string> dict = new Dictionary<UnityEngine.Object, string>();
		
		addPairs(dict, meshes, meshNames);
		addPairs(dict, materials, materialNames);
		addPairs(dict, textures, textureNames);
        
		return dict;
	}

	private static void addPairs<T>(Dictionary<UnityEngine.Object, string> dict, T[] objects, String[] names)
		where T : UnityEngine.Object
	{
		for (int i = 0; i < objects.Length; i++)
		{
			// Pairs by index, so each name array must be at least as long as its asset array.
			// Dictionary.Add throws on a repeated key, whether an asset or a name.
			dict.Add(objects[i], names[i]);
		}
	}

	public void AddAssetsToDatabase(Dictionary<string, UnityEngine.Object> db)
	{
		addPairs(db, meshes, meshNames);
		addPairs(db, materials, materialNames);
		addPairs(db, textures, textureNames);
	}
	
	private static void addPairs<T>(Dictionary<string, UnityEngine.Object> dict, T[] objects, String[] names)
		where T : UnityEngine.Object
	{
		for (int i = 0; i < objects.Length; i++)
		{
			dict.Add(names[i], objects[i]);
		}
	}
}
