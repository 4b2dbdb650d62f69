/*
 * Equality comparer for SearchableTypes that compares values directly and hashes each by its
 * integer value, shared through Instance.
 */
using System.Collections.Generic;


internal class SearchableTypesComparer : IEqualityComparer<SearchableTypes> {
	/// <summary>
	/// Instance.
	/// </summary>
	public static readonly SearchableTypesComparer Instance = new SearchableTypesComparer();

	public bool Equals (SearchableTypes x, SearchableTypes y)
	{
		return x == y;
	}

	public int GetHashCode (SearchableTypes obj)
	{
		return (int)obj;
	}
}
