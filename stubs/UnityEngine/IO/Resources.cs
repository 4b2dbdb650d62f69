// Stand-in for Unity's Resources (UnityEngine): loads assets from Engine.DataRoot/Resources (format in ResourceJson.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// File kinds in the order they are tried for one path.
		private static readonly string[] jsonExtensions = { ".json" };
		private static readonly string[] textExtensions = { ".txt", ".bytes", ".xml", ".csv" };
		private static readonly string[] imageExtensions = { ".png", ".jpg", ".tga", ".psd" };

		// Loaded assets by file (full path), so a path loads once until it is unloaded.
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		// Paths are relative to the Resources folder, without extension, in any letter case, as in Unity.
		// A prefab asked for as a component type gives that component of the prefab's root.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string root = Path.Combine(Engine.DataRoot, "Resources");
			Object found = Find(root, path, jsonExtensions, systemTypeInstance);
			if (found == null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				found = Find(root, path, textExtensions, systemTypeInstance);
			}
			if (found == null && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
			{
				found = Find(root, path, imageExtensions, systemTypeInstance);
			}
			return found;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// Forgets the asset: the next Load of its path reads the file again.
		public static void UnloadAsset(Object assetToUnload)
		{
			List<string> files = new List<string>();
			foreach (KeyValuePair<string, Object> pair in cache)
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					files.Add(pair.Key);
				}
			}
			foreach (string file in files)
			{
				cache.Remove(file);
			}
		}

		// Nothing is held that a live reference would not hold; done at once.
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = new AsyncOperation();
			operation.isDone = true;
			operation.progress = 1f;
			return operation;
		}

		// For Engine.Reset: every loaded asset is forgotten.
		internal static void Reset()
		{
			cache.Clear();
		}

		private static Object Find(string root, string path, string[] extensions, Type type)
		{
			foreach (string extension in extensions)
			{
				string file = FindFile(root, path + extension);
				if (file == null)
				{
					continue;
				}
				Object asset;
				if (!cache.TryGetValue(file, out asset) || asset == null)
				{
					asset = LoadFile(file, extension);
				}
				if (type.IsInstanceOfType(asset))
				{
					return asset;
				}
				GameObject prefab = asset as GameObject;
				if (prefab != null && typeof(Component).IsAssignableFrom(type))
				{
					Component component = prefab.GetComponent(type);
					if (component != null)
					{
						return component;
					}
				}
			}
			return null;
		}

		private static Object LoadFile(string file, string extension)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset;
			if (extension == ".json")
			{
				// Cached before it is filled in, so assets that name each other load once.
				return ResourceJson.Load(file, name, loaded => cache[file] = loaded);
			}
			if (Array.IndexOf(textExtensions, extension) >= 0)
			{
				asset = new TextAsset(File.ReadAllBytes(file));
			}
			else
			{
				int width;
				int height;
				ImageSize(file, out width, out height);
				asset = new Texture2D(width, height);
			}
			asset.name = name;
			cache[file] = asset;
			return asset;
		}

		// Finds root/relative, matching each name regardless of letter case.
		private static string FindFile(string root, string relative)
		{
			string exact = Path.Combine(root, relative);
			if (File.Exists(exact))
			{
				return exact;
			}
			string current = root;
			string[] parts = relative.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(current))
				{
					return null;
				}
				bool last = i == parts.Length - 1;
				string match = null;
				foreach (string entry in last ? Directory.GetFiles(current) : Directory.GetDirectories(current))
				{
					if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
					{
						match = entry;
						break;
					}
				}
				if (match == null)
				{
					return null;
				}
				current = match;
			}
			return current;
		}

		// Width and height from a PNG header; 1x1 for other images (only their presence matters here).
		private static void ImageSize(string file, out int width, out int height)
		{
			width = 1;
			height = 1;
			byte[] head = new byte[24];
			using (FileStream stream = File.OpenRead(file))
			{
				if (stream.Read(head, 0, head.Length) < head.Length)
				{
					return;
				}
			}
			if (head[0] == 0x89 && head[1] == (byte)'P' && head[2] == (byte)'N' && head[3] == (byte)'G')
			{
				width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
				height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
			}
		}
	}
}
