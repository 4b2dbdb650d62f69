using System.Globalization;

/// <summary>
/// Turns counts and prices into the text the menus show.
/// </summary>
public static class NumberFormatter
{
	/// <summary>
	/// A whole number with thousands separators: 12345 gives "12,345".
	/// </summary>
	public static string FormatNumber(int value)
	{
		return value.ToString("N0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// In-game money: 12345 gives "$12,345".
	/// </summary>
	public static string FormatSoftCurrency(int value)
	{
		return "$" + FormatNumber(value);
	}

	/// <summary>
	/// A store price held in cents: 999 gives "$9.99".
	/// </summary>
	public static string FormatHardCurrency(int cents)
	{
		return "$" + (cents / 100m).ToString("N2", CultureInfo.InvariantCulture);
	}
}
