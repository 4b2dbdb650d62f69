using System.Collections.Generic;

/// <summary>
/// List helpers, called as extension methods on lists.
/// </summary>
public static class DMList
{
	/// <summary>
	/// Puts the items in a random order (Fisher-Yates) drawn from UnityEngine.Random, so a seeded
	/// Random gives the same order.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// Adds item unless the list already holds it. Returns true if it was added.
	/// </summary>
	public static bool AddUnique<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
		{
			return false;
		}
		list.Add(item);
		return true;
	}
}
