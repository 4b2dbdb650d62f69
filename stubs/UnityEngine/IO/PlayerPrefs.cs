// Stand-in for Unity's PlayerPrefs (UnityEngine): int/float/string settings kept in prefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// prefs.json: {"int":{"key":1},"float":{"key":0.5},"string":{"key":"text"}}; a key lives in one of the three.
		private sealed class Store
		{
			public Dictionary<string, int> @int { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> @float { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> @string { get; set; } = new Dictionary<string, string>();
		}

		private static Store store;

		private static string FilePath
		{
			get { return Path.Combine(Engine.PersistentDataPath, "prefs.json"); }
		}

		private static Store Prefs
		{
			get
			{
				if (store == null)
				{
					string path = FilePath;
					store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
				}
				return store;
			}
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Prefs.@int[key] = value;
			// Every Set writes prefs.json at once in this stub, while Unity keeps changes in
			// memory and writes them on Save or when the application quits.
			Save();
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Prefs.@int.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Prefs.@float[key] = value;
			Save();
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float value;
			return Prefs.@float.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Prefs.@string[key] = value;
			Save();
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Prefs.@string.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static bool HasKey(string key)
		{
			Store prefs = Prefs;
			return prefs.@int.ContainsKey(key) || prefs.@float.ContainsKey(key) || prefs.@string.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			store = new Store();
			Save();
		}

		public static void Save()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(Prefs));
		}

		// For Engine.Reset and tests: forgets what is in memory; the next use reads prefs.json again.
		internal static void Reset()
		{
			store = null;
		}

		private static void Remove(string key)
		{
			Store prefs = Prefs;
			prefs.@int.Remove(key);
			prefs.@float.Remove(key);
			prefs.@string.Remove(key);
		}
	}
}
