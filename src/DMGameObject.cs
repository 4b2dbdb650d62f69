using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameObject hierarchy helpers. Searches below an object go depth first in child order and
/// include inactive objects; a Component argument stands for its GameObject.
/// </summary>
public static class DMGameObject
{
	/// <summary>
	/// The first object named name below root (root itself excluded), or null.
	/// </summary>
	public static GameObject FindChildByName(this GameObject root, string name)
	{
		Transform found = FindChild(root.transform, name);
		return found != null ? found.gameObject : null;
	}

	public static GameObject FindChildByName(this Component root, string name)
	{
		return FindChildByName(root.gameObject, name);
	}

	/// <summary>
	/// The T on the first object named name below root, or null if there is no such object or it
	/// has no T.
	/// </summary>
	public static T FindChildComponentByName<T>(this GameObject root, string name) where T : Component
	{
		GameObject child = FindChildByName(root, name);
		return child != null ? child.GetComponent<T>() : null;
	}

	public static T FindChildComponentByName<T>(this Component root, string name) where T : Component
	{
		return FindChildComponentByName<T>(root.gameObject, name);
	}

	/// <summary>
	/// The first T on root or below it, or null.
	/// </summary>
	public static T FindComponentInChildren<T>(this GameObject root) where T : Component
	{
		T component = root.GetComponent<T>();
		if (component != null)
		{
			return component;
		}
		Transform transform = root.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			component = FindComponentInChildren<T>(transform.GetChild(i).gameObject);
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Every T on root and below it.
	/// </summary>
	public static T[] FindComponentsInChildren<T>(GameObject root) where T : Component
	{
		List<T> components = new List<T>();
		CollectComponents(root.transform, components);
		return components.ToArray();
	}

	/// <summary>
	/// The first T on obj or one of its parents, or null.
	/// </summary>
	public static T FindComponentInParents<T>(GameObject obj) where T : Component
	{
		for (Transform transform = obj.transform; transform != null; transform = transform.parent)
		{
			T component = transform.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// An active T anywhere in the scene, or null.
	/// </summary>
	public static T FindComponent<T>() where T : Component
	{
		return (T)Object.FindObjectOfType(typeof(T));
	}

	/// <summary>
	/// Every active T in the scene.
	/// </summary>
	public static T[] FindComponents<T>() where T : Component
	{
		Object[] found = Object.FindObjectsOfType(typeof(T));
		T[] components = new T[found.Length];
		for (int i = 0; i < found.Length; i++)
		{
			components[i] = (T)found[i];
		}
		return components;
	}

	/// <summary>
	/// Every active T in the scene on an object named name.
	/// </summary>
	public static T[] FindComponents<T>(string name) where T : Component
	{
		List<T> components = new List<T>();
		foreach (T component in FindComponents<T>())
		{
			if (component.gameObject.name == name)
			{
				components.Add(component);
			}
		}
		return components.ToArray();
	}

	/// <summary>
	/// The other child of obj's parent named name, or null (also when obj has no parent).
	/// </summary>
	public static GameObject GetSiblingByName(GameObject obj, string name)
	{
		Transform parent = obj.transform.parent;
		if (parent == null)
		{
			return null;
		}
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform sibling = parent.GetChild(i);
			if (sibling != obj.transform && sibling.name == name)
			{
				return sibling.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// True if obj is ancestor or lies below it.
	/// </summary>
	public static bool IsDescendent(GameObject obj, GameObject ancestor)
	{
		if (obj == null || ancestor == null)
		{
			return false;
		}
		for (Transform transform = obj.transform; transform != null; transform = transform.parent)
		{
			if (transform == ancestor.transform)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Makes a copy of prefab at the scene root. The copy keeps the prefab's name: lookups by
	/// name find it as they would the prefab.
	/// </summary>
	public static GameObject Instantiate(GameObject prefab)
	{
		GameObject instance = (GameObject)Object.Instantiate(prefab);
		instance.name = prefab.name;
		return instance;
	}

	/// <summary>
	/// Makes a copy of prefab under parent, keeping the prefab's local position, rotation and
	/// scale. With useParentLayer the copy and everything below it take the parent's layer.
	/// </summary>
	public static GameObject Instantiate(GameObject parent, GameObject prefab, bool useParentLayer = false)
	{
		GameObject instance = Instantiate(prefab);
		AddChild(parent, instance, useParentLayer);
		return instance;
	}

	public static GameObject Instantiate(Component parent, GameObject prefab, bool useParentLayer = false)
	{
		return Instantiate(parent.gameObject, prefab, useParentLayer);
	}

	/// <summary>
	/// Puts child under parent, keeping child's local position, rotation and scale. With
	/// useParentLayer the child and everything below it take the parent's layer.
	/// </summary>
	public static void AddChild(this GameObject parent, GameObject child, bool useParentLayer = false)
	{
		Transform transform = child.transform;
		Vector3 localPosition = transform.localPosition;
		Quaternion localRotation = transform.localRotation;
		Vector3 localScale = transform.localScale;
		transform.parent = parent != null ? parent.transform : null;
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		transform.localScale = localScale;
		if (useParentLayer && parent != null)
		{
			SetLayerRecursively(child, parent.layer);
		}
	}

	public static void AddChild(this Component parent, GameObject child, bool useParentLayer = false)
	{
		AddChild(parent != null ? parent.gameObject : null, child, useParentLayer);
	}

	/// <summary>
	/// Detaches and destroys every child of parent.
	/// </summary>
	public static void RemoveAllChildren(GameObject parent)
	{
		Transform transform = parent.transform;
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			children.Add(transform.GetChild(i));
		}
		foreach (Transform child in children)
		{
			// Detached at once, since Destroy only takes effect at the end of the frame.
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	public static void RemoveAllChildren(Component parent)
	{
		RemoveAllChildren(parent.gameObject);
	}

	/// <summary>
	/// Sets the active flag of obj and of every object below it.
	/// </summary>
	public static void SetActiveRecursively(GameObject obj, bool active)
	{
		obj.SetActive(active);
		Transform transform = obj.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			SetActiveRecursively(transform.GetChild(i).gameObject, active);
		}
	}

	/// <summary>
	/// Puts obj and every object below it on layer.
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, int layer)
	{
		obj.layer = layer;
		Transform transform = obj.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			SetLayerRecursively(transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// The T on obj, added first if obj has none.
	/// </summary>
	public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
	{
		T component = obj.GetComponent<T>();
		if (component == null)
		{
			component = obj.AddComponent<T>();
		}
		return component;
	}

	private static Transform FindChild(Transform root, string name)
	{
		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = root.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = FindChild(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	private static void CollectComponents<T>(Transform transform, List<T> components) where T : Component
	{
		components.AddRange(transform.GetComponents<T>());
		for (int i = 0; i < transform.childCount; i++)
		{
			CollectComponents(transform.GetChild(i), components);
		}
	}
}
