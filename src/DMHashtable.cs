using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A string-keyed table as the web API sends and takes it: parameters of a call, and the JSON
/// objects of a reply (numbers read back as double, objects as Hashtable, arrays as ArrayList).
/// The getters convert on reading; a missing key gives null or 0.
/// </summary>
public class DMHashtable : Hashtable
{
	public DMHashtable()
	{
	}

	public DMHashtable(IDictionary source)
		: base(source)
	{
	}

	public string GetString(string key)
	{
		object value = this[key];
		if (value == null)
		{
			return null;
		}
		return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public int GetInt(string key)
	{
		object value = this[key];
		return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	public uint GetUint(string key)
	{
		object value = this[key];
		return value == null ? 0u : Convert.ToUInt32(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A nested object, or null when the key is missing or holds no object.
	/// </summary>
	public DMHashtable GetHashtable(string key)
	{
		return ToTable(this[key]);
	}

	/// <summary>
	/// The items of a nested array, converted to T (objects to DMHashtable); null when the key
	/// holds no array.
	/// </summary>
	public List<T> GetList<T>(string key)
	{
		IList items = this[key] as IList;
		if (items == null)
		{
			return null;
		}

		List<T> list = new List<T>(items.Count);
		foreach (object item in items)
		{
			if (typeof(T) == typeof(DMHashtable))
			{
				list.Add((T)(object)ToTable(item));
			}
			else if (item is T)
			{
				list.Add((T)item);
			}
			else
			{
				list.Add((T)Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture));
			}
		}
		return list;
	}

	public void SetString(string key, string value)
	{
		this[key] = value;
	}

	public void SetInt(string key, int value)
	{
		this[key] = value;
	}

	public void SetLong(string key, long value)
	{
		this[key] = value;
	}

	public void SetObject(string key, object value)
	{
		this[key] = value;
	}

	private static DMHashtable ToTable(object value)
	{
		if (value is DMHashtable)
		{
			return (DMHashtable)value;
		}
		IDictionary dictionary = value as IDictionary;
		return dictionary == null ? null : new DMHashtable(dictionary);
	}
}
