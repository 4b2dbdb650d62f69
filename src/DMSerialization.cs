using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Turns an object's public fields into a Hashtable that DMMiniJSON can write, and back.
/// Numbers, strings and bools are kept as they are; enums are written by name; a Definition is
/// written as its Identifier and looked up again in the DefinitionManager; arrays and lists become
/// ArrayLists; dictionaries and other classes or structs become nested Hashtables. Engine objects
/// (scene objects and assets) are not written.
/// </summary>
public static class DMSerialization
{
	/// <summary>
	/// The public instance fields of obj, by name.
	/// </summary>
	public static Hashtable SerializeObject(object obj)
	{
		Hashtable table = new Hashtable();
		foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (IsWritable(field.FieldType))
			{
				table[field.Name] = SerializeValue(field.GetValue(obj));
			}
		}
		return table;
	}

	/// <summary>
	/// Sets obj's public fields from source, as written by SerializeObject (possibly after a trip
	/// through JSON). Fields missing from source keep their values. Returns false if source is
	/// null or a value does not fit its field; the fields that fit are still set.
	/// </summary>
	public static bool DeserializeObject(object obj, Hashtable source)
	{
		if (obj == null || source == null)
		{
			return false;
		}
		bool ok = true;
		foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.IsInitOnly || !IsWritable(field.FieldType) || !source.ContainsKey(field.Name))
			{
				continue;
			}
			object value;
			if (DeserializeValue(source[field.Name], field.FieldType, out value))
			{
				field.SetValue(obj, value);
			}
			else
			{
				DMDebug.LogError("DMSerialization: Cannot read field {0} of {1} from {2}.", field.Name, obj.GetType(), source[field.Name]);
				ok = false;
			}
		}
		return ok;
	}

	private static bool IsWritable(Type type)
	{
		return !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type);
	}

	private static object SerializeValue(object value)
	{
		if (value == null || value is string || value is bool || value.GetType().IsPrimitive || value is decimal)
		{
			return value;
		}
		if (value is Enum)
		{
			return value.ToString();
		}
		if (value is Definition)
		{
			return ((Definition)value).Identifier;
		}
		if (value is IDictionary)
		{
			Hashtable table = new Hashtable();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				table[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = SerializeValue(entry.Value);
			}
			return table;
		}
		if (value is IEnumerable)
		{
			ArrayList list = new ArrayList();
			foreach (object item in (IEnumerable)value)
			{
				list.Add(SerializeValue(item));
			}
			return list;
		}
		return SerializeObject(value);
	}

	private static bool DeserializeValue(object source, Type type, out object value)
	{
		value = null;
		if (source == null)
		{
			// Null only fits reference types; a value type keeps its default.
			if (type.IsValueType)
			{
				value = Activator.CreateInstance(type);
			}
			return true;
		}
		try
		{
			if (type == typeof(string))
			{
				value = Convert.ToString(source, CultureInfo.InvariantCulture);
				return true;
			}
			if (type.IsEnum)
			{
				string name = source as string;
				value = name != null ? Enum.Parse(type, name) : Enum.ToObject(type, Convert.ToInt64(source, CultureInfo.InvariantCulture));
				return true;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				value = Convert.ChangeType(source, type, CultureInfo.InvariantCulture);
				return true;
			}
			if (typeof(Definition).IsAssignableFrom(type))
			{
				string identifier = source as string;
				value = DMString.IsSpecified(identifier) ? DefinitionManager.Get(type, identifier) : null;
				return true;
			}
			if (type.IsArray)
			{
				IList items = source as IList;
				if (items == null)
				{
					return false;
				}
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					object item;
					if (!DeserializeValue(items[i], elementType, out item))
					{
						return false;
					}
					array.SetValue(item, i);
				}
				value = array;
				return true;
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				IDictionary entries = source as IDictionary;
				if (entries == null)
				{
					return false;
				}
				Type[] arguments = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in entries)
				{
					object key;
					object item;
					if (!DeserializeValue(entry.Key, arguments[0], out key) || !DeserializeValue(entry.Value, arguments[1], out item))
					{
						return false;
					}
					dictionary[key] = item;
				}
				value = dictionary;
				return true;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				IList items = source as IList;
				if (items == null)
				{
					return false;
				}
				Type elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object entry in items)
				{
					object item;
					if (!DeserializeValue(entry, elementType, out item))
					{
						return false;
					}
					list.Add(item);
				}
				value = list;
				return true;
			}
			if (type == typeof(object))
			{
				value = source;
				return true;
			}
			Hashtable fields = source as Hashtable;
			if (fields == null)
			{
				return false;
			}
			// Structs are filled while boxed, then handed back boxed.
			object nested = Activator.CreateInstance(type);
			bool ok = DeserializeObject(nested, fields);
			value = nested;
			return ok;
		}
		catch (Exception exception)
		{
			if (exception is FormatException || exception is InvalidCastException || exception is ArgumentException ||
				exception is OverflowException || exception is MissingMethodException)
			{
				return false;
			}
			throw;
		}
	}
}
