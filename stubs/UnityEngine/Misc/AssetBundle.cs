// Stand-in for Unity's AssetBundle (UnityEngine): a bundle "file" is a folder holding one <asset name>.json per
// asset, in the format of Resources (see ResourceJson.cs); loads finish at once.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly string mFolder;
		// Loaded assets by name, so an asset loads once per bundle.
		private readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		private AssetBundle(string folder)
		{
			mFolder = folder;
			name = Path.GetFileName(folder);
		}

		// Null when there is no bundle (folder) at path.
		public static AssetBundle CreateFromFile(string path)
		{
			return Directory.Exists(path) ? new AssetBundle(path) : null;
		}

		// The request is done at once; its asset is null when the bundle has no asset of that name and type.
		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			Object asset = Load(name);
			return new AssetBundleRequest(type.IsInstanceOfType(asset) ? asset : null);
		}

		// The bundle is destroyed; with unloadAllLoadedObjects, so are the assets loaded from it.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in mLoaded.Values)
				{
					DestroyImmediate(asset, true);
				}
			}
			mLoaded.Clear();
			DestroyImmediate(this, true);
		}

		private Object Load(string assetName)
		{
			Object asset;
			if (mLoaded.TryGetValue(assetName, out asset) && asset != null)
			{
				return asset;
			}
			foreach (string file in Directory.GetFiles(mFolder, "*.json"))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(file), assetName, StringComparison.OrdinalIgnoreCase))
				{
					return ResourceJson.Load(file, assetName, loaded => mLoaded[assetName] = loaded);
				}
			}
			return null;
		}
	}
}
