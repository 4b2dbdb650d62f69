// Stand-in for Unity's asset deserialisation (no public Unity API): builds prefabs and assets from Resources/*.json.
//
// Format of Resources/<path>.json (comments and trailing commas allowed):
//
// A prefab (a GameObject hierarchy; no top-level "type"):
//   {
//     "name": "Door",                 optional, default: the file name (children: "GameObject")
//     "tag": "Untagged",              optional
//     "layer": 0,                     optional
//     "active": true,                 optional, default true
//     "position": [0, 0, 0],          optional, local position
//     "rotation": [0, 0, 0, 1],       optional, local rotation: quaternion [x, y, z, w] or Euler angles [x, y, z] in degrees
//     "scale": [1, 1, 1],             optional, local scale
//     "components": [                 optional, added in this order
//       { "type": "BoxCollider", "fields": { "isTrigger": true } },
//       { "type": "UILabel", "fields": { "text": "Hi", "color": [1, 1, 1, 1] } }
//     ],
//     "children": [ { ...same shape as a prefab... } ]
//   }
//   "type": "Transform" in "components" sets fields of the object's own Transform; a component type that is
//   already on the object (added by [RequireComponent]) is filled in rather than added twice.
//
// An asset (a ScriptableObject or another Object such as a Material):
//   { "type": "ConfigurationState", "name": "Config", "fields": { ... } }      ("name" optional, default: the file name)
//   A "Shader" asset is the shader of its name (Shader.Find).
//
// "type" is a type name as written in C#, with its namespace when it has one ("HutongGames.PlayMaker.FsmBool",
// "AIDef", "Outer+Nested"); UnityEngine types may omit "UnityEngine.". Types are looked up in all loaded assemblies.
//
// "fields" maps member names to values. A member is a public field, a non-public field with [SerializeField]
// (declared on the type or any base class), or else a property with a setter. Values by the member's type:
//   numbers                    int, float, double, long, byte... (also a type with an implicit conversion from int or float, as LayerMask)
//   strings, true/false        string, bool
//   "Name" or a number         an enum ("A, B" for flags)
//   [x, y]                     Vector2
//   [x, y, z]                  Vector3
//   [x, y, z, w]               Vector4, Quaternion
//   [r, g, b] / [r, g, b, a]   Color (alpha 1 when left out); Color32 with 0-255 numbers
//   [x, y, width, height]      Rect
//   [cx, cy, cz, sx, sy, sz]   Bounds (centre and size)
//   [ ... ]                    an array or a List<T> of any of these
//   { "member": value, ... }   a nested [Serializable] class or struct, filled in the same way
//   null                       null (or the default value)
//   { "ref": "Child/Path" }    a GameObject of the same prefab, by path of names from the prefab's root
//                              ("" is the root itself); for a Component member, its component of the member's type,
//                              or of the type named by "component": { "ref": "Gun/Muzzle", "component": "Transform" }
//   { "asset": "Other/Path" }  another asset from Resources, loaded as the member's type (a prefab, a TextAsset...)
//
// Prefabs are kept as inactive templates outside the scene: they are not found by Find or FindObjectsOfType,
// receive no messages, and Instantiate makes live copies of them. Assets' members are set before their
// OnEnable runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class ResourceJson
	{
		private static readonly JsonDocumentOptions options = new JsonDocumentOptions
		{
			CommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
		};

		private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		private static bool referencesLoaded;

		// Reads one .json file into a prefab or an asset. register is given the new object before its members are
		// set, so that assets naming each other load once.
		internal static Object Load(string file, string defaultName, Action<Object> register)
		{
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
			{
				JsonElement root = document.RootElement;
				JsonElement typeName;
				if (root.TryGetProperty("type", out typeName))
				{
					return LoadAsset(root, FindType(typeName.GetString()), defaultName, register, file);
				}
				return LoadPrefab(root, defaultName, register, file);
			}
		}

		private static Object LoadAsset(JsonElement root, Type type, string defaultName, Action<Object> register, string file)
		{
			bool scriptable = typeof(ScriptableObject).IsAssignableFrom(type);
			JsonElement name;
			string assetName = root.TryGetProperty("name", out name) ? name.GetString() : defaultName;
			// A shader is the one of that name, as Shader.Find gives it.
			Object asset = type == typeof(Shader) ? Shader.Find(assetName)
				: scriptable ? ScriptableObject.Construct(type) : (Object)Activator.CreateInstance(type, true);
			asset.name = assetName;
			register(asset);
			JsonElement fields;
			if (root.TryGetProperty("fields", out fields))
			{
				SetMembers(asset, fields, null, file);
			}
			if (scriptable)
			{
				((ScriptableObject)asset).CallMessage("OnEnable");
			}
			return asset;
		}

		private static Object LoadPrefab(JsonElement root, string defaultName, Action<Object> register, string file)
		{
			List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
			GameObject prefab = Build(root, null, defaultName, pending);
			register(prefab);
			foreach (KeyValuePair<Component, JsonElement> entry in pending)
			{
				SetMembers(entry.Key, entry.Value, prefab, file);
			}
			return prefab;
		}

		// Makes the object and its children with their components; members are set once all exist.
		private static GameObject Build(JsonElement element, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> pending)
		{
			JsonElement value;
			string name = element.TryGetProperty("name", out value) ? value.GetString() : defaultName;
			GameObject gameObject = GameObject.CreateAsset(name);
			Transform transform = gameObject.transform;
			if (parent != null)
			{
				transform.parent = parent;
			}
			if (element.TryGetProperty("tag", out value))
			{
				gameObject.tag = value.GetString();
			}
			if (element.TryGetProperty("layer", out value))
			{
				gameObject.layer = value.GetInt32();
			}
			if (element.TryGetProperty("position", out value))
			{
				transform.localPosition = (Vector3)Convert(value, typeof(Vector3), null, "position");
			}
			if (element.TryGetProperty("rotation", out value))
			{
				transform.localRotation = value.GetArrayLength() == 3
					? Quaternion.Euler((Vector3)Convert(value, typeof(Vector3), null, "rotation"))
					: (Quaternion)Convert(value, typeof(Quaternion), null, "rotation");
			}
			if (element.TryGetProperty("scale", out value))
			{
				transform.localScale = (Vector3)Convert(value, typeof(Vector3), null, "scale");
			}
			if (element.TryGetProperty("components", out value))
			{
				List<Component> listed = new List<Component>();
				foreach (JsonElement entry in value.EnumerateArray())
				{
					Type type = FindType(entry.GetProperty("type").GetString());
					Component component = gameObject.GetComponent(type);
					if (component == null || listed.Contains(component) || component.GetType() != type)
					{
						component = gameObject.AddComponent(type);
					}
					listed.Add(component);
					JsonElement fields;
					if (entry.TryGetProperty("fields", out fields))
					{
						pending.Add(new KeyValuePair<Component, JsonElement>(component, fields));
					}
				}
			}
			if (element.TryGetProperty("children", out value))
			{
				foreach (JsonElement child in value.EnumerateArray())
				{
					Build(child, transform, "GameObject", pending);
				}
			}
			if (element.TryGetProperty("active", out value))
			{
				gameObject.SetActive(value.GetBoolean());
			}
			return gameObject;
		}

		private static void SetMembers(object target, JsonElement fields, GameObject prefab, string file)
		{
			Type type = target.GetType();
			foreach (JsonProperty property in fields.EnumerateObject())
			{
				FieldInfo field = FindField(type, property.Name);
				if (field != null)
				{
					field.SetValue(target, Convert(property.Value, field.FieldType, prefab, file));
					continue;
				}
				PropertyInfo setter = type.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
				if (setter == null || !setter.CanWrite)
				{
					throw new InvalidDataException(file + ": " + type.FullName + " has no serialised member " + property.Name);
				}
				setter.SetValue(target, Convert(property.Value, setter.PropertyType, prefab, file));
			}
		}

		// Public fields and [SerializeField] non-public fields, through the class hierarchy.
		private static FieldInfo FindField(Type type, string name)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				FieldInfo field = current.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (field != null && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
				{
					return field;
				}
			}
			return null;
		}

		private static object Convert(JsonElement value, Type type, GameObject prefab, string file)
		{
			if (value.ValueKind == JsonValueKind.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return Reference(value, type, prefab, file);
			}
			if (type == typeof(string))
			{
				return value.GetString();
			}
			if (type == typeof(bool))
			{
				return value.GetBoolean();
			}
			if (type.IsEnum)
			{
				return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString()) : Enum.ToObject(type, value.GetInt64());
			}
			if (type == typeof(float) || type == typeof(double))
			{
				return System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
			}
			if (type.IsPrimitive)
			{
				return System.Convert.ChangeType(value.GetInt64(), type, CultureInfo.InvariantCulture);
			}
			if (value.ValueKind == JsonValueKind.Number)
			{
				return FromNumber(value, type, file);
			}
			if (value.ValueKind == JsonValueKind.Array)
			{
				if (type.IsArray)
				{
					Type itemType = type.GetElementType();
					Array array = Array.CreateInstance(itemType, value.GetArrayLength());
					int index = 0;
					foreach (JsonElement item in value.EnumerateArray())
					{
						array.SetValue(Convert(item, itemType, prefab, file), index++);
					}
					return array;
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type itemType = type.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(type);
					foreach (JsonElement item in value.EnumerateArray())
					{
						list.Add(Convert(item, itemType, prefab, file));
					}
					return list;
				}
				return FromNumbers(Numbers(value), type, file);
			}
			object instance = Cloner.Construct(type);
			SetMembers(instance, value, prefab, file);
			return instance;
		}

		// { "ref": ... } inside the prefab, or { "asset": ... } from Resources.
		private static Object Reference(JsonElement value, Type type, GameObject prefab, string file)
		{
			JsonElement path;
			if (value.TryGetProperty("asset", out path))
			{
				Object asset = Resources.Load(path.GetString(), type);
				if (asset == null)
				{
					throw new InvalidDataException(file + ": no " + type.Name + " asset at " + path.GetString());
				}
				return asset;
			}
			if (!value.TryGetProperty("ref", out path) || prefab == null)
			{
				throw new InvalidDataException(file + ": a reference to an Object is {\"ref\":...} inside a prefab or {\"asset\":...}");
			}
			string name = path.GetString();
			Transform found = name.Length == 0 ? prefab.transform : prefab.transform.Find(name);
			if (found == null)
			{
				throw new InvalidDataException(file + ": no object " + name + " in the prefab");
			}
			JsonElement componentName;
			Type componentType = value.TryGetProperty("component", out componentName) ? FindType(componentName.GetString()) : type;
			if (componentType == typeof(GameObject))
			{
				return found.gameObject;
			}
			Component component = found.GetComponent(componentType);
			if (component == null)
			{
				throw new InvalidDataException(file + ": object " + name + " has no " + componentType.Name);
			}
			return component;
		}

		// A number for a type that converts implicitly from int or float (LayerMask).
		private static object FromNumber(JsonElement value, Type type, string file)
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if (method.Name == "op_Implicit" && method.ReturnType == type)
				{
					Type from = method.GetParameters()[0].ParameterType;
					if (from == typeof(int) || from == typeof(float))
					{
						object number = from == typeof(int) ? (object)value.GetInt32() : value.GetSingle();
						return method.Invoke(null, new object[] { number });
					}
				}
			}
			throw new InvalidDataException(file + ": a number cannot be a " + type.Name);
		}

		private static float[] Numbers(JsonElement value)
		{
			float[] numbers = new float[value.GetArrayLength()];
			int index = 0;
			foreach (JsonElement item in value.EnumerateArray())
			{
				numbers[index++] = item.GetSingle();
			}
			return numbers;
		}

		private static object FromNumbers(float[] n, Type type, string file)
		{
			if (type == typeof(Vector2) && n.Length == 2)
			{
				return new Vector2(n[0], n[1]);
			}
			if (type == typeof(Vector3) && n.Length == 3)
			{
				return new Vector3(n[0], n[1], n[2]);
			}
			if (type == typeof(Vector4) && n.Length == 4)
			{
				return new Vector4(n[0], n[1], n[2], n[3]);
			}
			if (type == typeof(Quaternion) && n.Length == 4)
			{
				return new Quaternion(n[0], n[1], n[2], n[3]);
			}
			if (type == typeof(Color) && (n.Length == 3 || n.Length == 4))
			{
				return new Color(n[0], n[1], n[2], n.Length == 4 ? n[3] : 1f);
			}
			if (type == typeof(Color32) && (n.Length == 3 || n.Length == 4))
			{
				return new Color32((byte)n[0], (byte)n[1], (byte)n[2], n.Length == 4 ? (byte)n[3] : (byte)255);
			}
			if (type == typeof(Rect) && n.Length == 4)
			{
				return new Rect(n[0], n[1], n[2], n[3]);
			}
			if (type == typeof(Bounds) && n.Length == 6)
			{
				return new Bounds(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5]));
			}
			throw new InvalidDataException(file + ": " + n.Length + " numbers cannot be a " + type.Name);
		}

		// A type by its C# name over all loaded assemblies (and those they reference); UnityEngine's without namespace.
		internal static Type FindType(string name)
		{
			Type type;
			if (types.TryGetValue(name, out type))
			{
				return type;
			}
			type = Search(name);
			if (type == null && !referencesLoaded)
			{
				LoadReferences();
				type = Search(name);
			}
			if (type == null)
			{
				throw new InvalidDataException("Unknown type " + name);
			}
			types[name] = type;
			return type;
		}

		private static Type Search(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		// Loads every assembly that a loaded one references, until no new one comes.
		private static void LoadReferences()
		{
			referencesLoaded = true;
			HashSet<string> seen = new HashSet<string>();
			bool added = true;
			while (added)
			{
				added = false;
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					seen.Add(assembly.GetName().Name);
				}
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
					{
						if (seen.Add(reference.Name))
						{
							try
							{
								Assembly.Load(reference);
								added = true;
							}
							catch (FileNotFoundException)
							{
							}
						}
					}
				}
			}
		}
	}
}
