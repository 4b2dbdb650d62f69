using System.Collections.Generic;
using System.Text;

/// <summary>
/// String helpers that treat null and empty alike.
/// </summary>
public static class DMString
{
	/// <summary>
	/// True for a string with at least one character.
	/// </summary>
	public static bool IsSpecified(this string value)
	{
		return !string.IsNullOrEmpty(value);
	}

	/// <summary>
	/// True for null or the empty string.
	/// </summary>
	public static bool IsUnspecified(string value)
	{
		return string.IsNullOrEmpty(value);
	}

	/// <summary>
	/// The items' text joined by separator; an empty or null list gives "".
	/// </summary>
	public static string Join<T>(IEnumerable<T> items, string separator)
	{
		if (items == null)
		{
			return string.Empty;
		}
		StringBuilder text = new StringBuilder();
		bool first = true;
		foreach (T item in items)
		{
			if (!first)
			{
				text.Append(separator);
			}
			text.Append(item);
			first = false;
		}
		return text.ToString();
	}

	/// <summary>
	/// The string without leading and trailing white space; null stays null.
	/// </summary>
	public static string Trim(string value)
	{
		return value == null ? null : value.Trim();
	}
}
