// Stand-in for Unity's Instantiate (UnityEngine): deep copy of a GameObject hierarchy or of another Object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Copies objects as Unity's serialization does: fields a script declares are copied when Unity would
	/// serialize them (public or [SerializeField]; not [NonSerialized], static or readonly); all fields declared
	/// by the engine and plug-in stand-ins are copied. The other fields keep what the constructor gave them.
	/// References to objects inside the copied hierarchy point to their copies; arrays, lists and
	/// [Serializable] classes are copied; other references are shared.
	/// </summary>
	internal sealed class Cloner
	{
		/// <summary>
		/// Copies a GameObject with its children, components and field values, or a lone Object, in
		/// two passes: CloneTree builds the objects and fills map from each original to its copy,
		/// then CopyFields sets the fields that FieldsToCopy picks, with CopyValue sending
		/// references through map so they point into the copy; Scene.deferDepth holds Awake and
		/// OnEnable back until the copy is complete.
		/// </summary>
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

		internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || original.destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Cloner cloner = new Cloner();
			GameObject sourceObject = original as GameObject;
			if ((object)sourceObject == null && original is Component)
				sourceObject = ((Component)original).gameObject;
			if ((object)sourceObject == null)
			{
				Object copy = (Object)cloner.CloneInstance(original);
				cloner.map[original] = copy;
				cloner.CopyFields(original, copy);
				copy.name = original.name + "(Clone)";
				ScriptableObject asset = copy as ScriptableObject;
				if ((object)asset != null)
				{
					Scene.scriptableObjects.Add(asset);
					asset.CallMessage("OnEnable");
				}
				return copy;
			}
			Scene.deferDepth++;
			GameObject root;
			try
			{
				root = cloner.CloneTree(sourceObject, null);
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(cloner.map))
					if (pair.Key is Component && !(pair.Key is Transform))
						cloner.CopyFields(pair.Key, pair.Value);
				root.name = sourceObject.name + "(Clone)";
				Transform t = root.transform;
				t.localPosition = placed ? position : sourceObject.transform.position;
				t.localRotation = placed ? rotation : sourceObject.transform.rotation;
				t.localScale = sourceObject.transform.localScale;
			}
			finally
			{
				Scene.deferDepth--;
			}
			if (root.activeInHierarchy)
				Scene.Activate(root);
			if (original is Component)
				return (Object)cloner.map[original];
			return root;
		}

		GameObject CloneTree(GameObject source, Transform parent)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			copy.hideFlags = source.hideFlags;
			Transform t = copy.transform;
			t.Reparent(parent);
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			if (!source.activeSelf)
				copy.SetActive(false);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component component = (Component)CloneInstance(c);
				map[c] = component;
				copy.Attach(component);
			}
			foreach (Transform child in source.transform.children)
				if (!child.gameObject.destroyed)
					CloneTree(child.gameObject, t);
			return copy;
		}

		/// <summary>A new instance of the type, made by its constructor when it has one without parameters (as Unity's serializer does).</summary>
		internal static object Construct(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		/// <summary>A new instance of the same type.</summary>
		object CloneInstance(object source)
		{
			object copy = Construct(source.GetType());
			Object o = copy as Object;
			if ((object)o != null && o.GetInstanceID() == 0)
				o.NewIdentity();
			return copy;
		}

		/// <summary>Types of the engine and plug-in stand-ins, whose fields are all copied.</summary>
		static bool IsStandIn(Type type)
		{
			return type.Assembly == engineAssembly || type.Assembly.GetName().Name == "Plugins";
		}

		static bool IsEngineBase(Type type)
		{
			return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
				|| type == typeof(MonoBehaviour) || type == typeof(ScriptableObject) || type == typeof(object);
		}

		static FieldInfo[] FieldsToCopy(Type type)
		{
			FieldInfo[] fields;
			if (copiedFields.TryGetValue(type, out fields))
				return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool standIn = IsStandIn(t);
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsLiteral)
						continue;
					if (!standIn && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType)))
						continue;
					list.Add(f);
				}
			}
			fields = list.ToArray();
			copiedFields[type] = fields;
			return fields;
		}

		/// <summary>
		/// As Unity's serializer does for a new script or asset: null serialized fields of the game's classes get an
		/// empty array or list, an empty string or a new [Serializable] object (to a depth of 7, as Unity).
		/// </summary>
		internal static void FillSerializedDefaults(object target, int depth = 0)
		{
			if (depth > 7)
				return;
			for (Type t = target.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				if (IsStandIn(t))
					continue;
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))
						|| !Serializable(f.FieldType) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType))
						continue;
					Type type = f.FieldType;
					object value;
					if (type == typeof(string))
						value = "";
					else if (type.IsArray)
						value = Array.CreateInstance(type.GetElementType(), 0);
					else if (type.IsValueType)
						continue;
					else if (type.GetConstructor(Type.EmptyTypes) == null && !type.IsGenericType)
						continue;
					else
					{
						value = Activator.CreateInstance(type, true);
						if (!type.IsGenericType)
							FillSerializedDefaults(value, depth + 1);
					}
					f.SetValue(target, value);
				}
			}
		}

		/// <summary>Whether Unity's serializer keeps a field of that type.</summary>
		static bool Serializable(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
				return true;
			if (type.IsArray)
				return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && Serializable(type.GetElementType());
			if (type.IsGenericType)
				return type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]);
			if (type.IsInterface || type.IsAbstract || type == typeof(object) || typeof(Delegate).IsAssignableFrom(type))
				return false;
			if (type.Assembly == engineAssembly)
				return true;
			return type.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(type);
		}

		static bool IsSystem(Type type)
		{
			return type.Namespace != null && type.Namespace.StartsWith("System");
		}

		void CopyFields(object source, object copy)
		{
			if (source is Behaviour)
				((Behaviour)copy).enabled = ((Behaviour)source).enabled;
			foreach (FieldInfo f in FieldsToCopy(source.GetType()))
				f.SetValue(copy, CopyValue(f.GetValue(source)));
		}

		/// <summary>The value a copied field gets.</summary>
		object CopyValue(object value)
		{
			// A null field stays null in the copy here, while Unity's serializer gives a script's
			// null serialized list, array or [Serializable] class field an empty or new one.
			if (value == null)
				return null;
			object mapped;
			if (map.TryGetValue(value, out mapped))
				return mapped;
			Type type = value.GetType();
			if (value is Object || type.IsPrimitive || type.IsEnum || value is string || value is Delegate)
				return value;
			if (type.IsArray)
			{
				Array source = (Array)value;
				if (source.Rank != 1)
					return source.Clone();
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				map[value] = array;
				for (int i = 0; i < source.Length; i++)
					array.SetValue(CopyValue(source.GetValue(i)), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList source = (IList)value;
				IList list = (IList)Activator.CreateInstance(type, source.Count);
				map[value] = list;
				foreach (object item in source)
					list.Add(CopyValue(item));
				return list;
			}
			if (value is IDictionary && type.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary source = (IDictionary)value;
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				map[value] = dictionary;
				foreach (DictionaryEntry entry in source)
					dictionary[CopyValue(entry.Key)] = CopyValue(entry.Value);
				return dictionary;
			}
			// A struct is returned as it is, so a list or array inside a [Serializable] struct is
			// shared with the original here, while Unity's serializer gives the copy its own.
			if (type.IsValueType)
				return value;
			if (type.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(type) || type.Assembly == engineAssembly)
			{
				object copy = CloneInstance(value);
				// Recording the copy in map keeps two fields that shared one [Serializable] object
				// sharing one copy, while Unity's default serializer writes it inline and gives
				// each field a separate object.
				map[value] = copy;
				foreach (FieldInfo f in FieldsToCopy(type))
					f.SetValue(copy, CopyValue(f.GetValue(value)));
				return copy;
			}
			return value;
		}
	}
}
