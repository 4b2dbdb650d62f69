using System;
using System.Collections.Generic;

/// <summary>
/// Objects registered under their class and a numeric identifier (for example one set of models
/// per player). A destroyed object is treated as absent.
/// </summary>
public static class DMObjectRegistry
{
	private static Dictionary<Type, Dictionary<int, UnityEngine.Object>> sObjects = new Dictionary<Type, Dictionary<int, UnityEngine.Object>>();

	/// <summary>
	/// A stable number for a name (32-bit FNV-1a over its characters), the same in every run.
	/// </summary>
	public static int HashIdentifier(string name)
	{
		uint hash = 2166136261;
		foreach (char c in name)
		{
			hash ^= c;
			hash *= 16777619;
		}
		return unchecked((int)hash);
	}

	/// <summary>
	/// Registers obj under its class and identifier, replacing what was there.
	/// </summary>
	public static void Register(UnityEngine.Object obj, int identifier)
	{
		Type type = obj.GetType();
		Dictionary<int, UnityEngine.Object> objects;
		if (!sObjects.TryGetValue(type, out objects))
		{
			objects = new Dictionary<int, UnityEngine.Object>();
			sObjects[type] = objects;
		}
		objects[identifier] = obj;
	}

	/// <summary>
	/// The live object registered under type (or a class derived from it) and identifier, or null.
	/// </summary>
	public static UnityEngine.Object Get(Type type, int identifier)
	{
		foreach (KeyValuePair<Type, Dictionary<int, UnityEngine.Object>> entry in sObjects)
		{
			UnityEngine.Object obj;
			if (type.IsAssignableFrom(entry.Key) && entry.Value.TryGetValue(identifier, out obj) && obj != null)
			{
				return obj;
			}
		}
		return null;
	}

	/// <summary>
	/// A live object of class T (or derived from it) under any identifier, or null.
	/// </summary>
	public static T Get<T>() where T : UnityEngine.Object
	{
		foreach (KeyValuePair<Type, Dictionary<int, UnityEngine.Object>> entry in sObjects)
		{
			if (typeof(T).IsAssignableFrom(entry.Key))
			{
				foreach (UnityEngine.Object obj in entry.Value.Values)
				{
					if (obj != null)
					{
						return (T)obj;
					}
				}
			}
		}
		return null;
	}
}
