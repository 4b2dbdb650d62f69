using System;

/// <summary>
/// Writes and compares the callsigns (backend usernames) players are known by.
/// </summary>
public static class CallsignFormatter
{
	public static string Format(string callsign, CallsignFormat format)
	{
		if (string.IsNullOrEmpty(callsign))
		{
			return string.Empty;
		}

		switch (format)
		{
			case CallsignFormat.UpperCase:
				return callsign.ToUpperInvariant();
			default:
				return callsign;
		}
	}

	/// <summary>
	/// True when both name the same callsign, whatever the letter case it is written in. An empty
	/// callsign matches nothing.
	/// </summary>
	public static bool DoCallsignsMatch(string first, string second)
	{
		if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
		{
			return false;
		}
		return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
	}
}
