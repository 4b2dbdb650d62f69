using System;
using System.Collections.Generic;

/// <summary>
/// Holds at most one object per type, registered and looked up by that type.
/// </summary>
public class TypeDict
{
	private Dictionary<Type, object> mItems = new Dictionary<Type, object>();

	/// <summary>
	/// Registers item under T, replacing any object registered under T before.
	/// </summary>
	public void Add<T>(T item)
	{
		mItems[typeof(T)] = item;
	}

	/// <summary>
	/// The object registered under T, or null (default) if there is none.
	/// </summary>
	public T Get<T>()
	{
		object item;
		if (mItems.TryGetValue(typeof(T), out item))
		{
			return (T)item;
		}
		return default(T);
	}

	/// <summary>
	/// Removes whatever is registered under T.
	/// </summary>
	public void Remove<T>()
	{
		mItems.Remove(typeof(T));
	}

	/// <summary>
	/// Removes item under T, but only if it is the object registered there.
	/// </summary>
	public void Remove<T>(T item)
	{
		object registered;
		if (mItems.TryGetValue(typeof(T), out registered) && Equals(registered, item))
		{
			mItems.Remove(typeof(T));
		}
	}
}
