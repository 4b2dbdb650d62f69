using System;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Time and duration text.
/// </summary>
public static class DMTime
{
	// Duration fields a format may name: upper case is the whole duration in that unit, lower
	// case the part left over from the next larger unit.
	private static readonly string[] DurationFields = { "D", "H", "h", "M", "m", "S", "s" };

	private static readonly Regex DurationField = new Regex(@"\{([DHhMmSs])([:,}])");

	/// <summary>
	/// The local date and time now, for save descriptions.
	/// </summary>
	public static string DateTimeString
	{
		get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture); }
	}

	/// <summary>
	/// The UTC time now in ISO 8601 form, for time stamps kept in saved records.
	/// </summary>
	public static string Timestamp
	{
		get { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture); }
	}

	/// <summary>
	/// Formats a duration in seconds with named fields in string.Format style:
	/// {D} days, {H} total hours, {h} hours of the day, {M} total minutes, {m} minutes of the hour,
	/// {S} total seconds, {s} seconds of the minute; each may take a number format, so
	/// "{M:D2}:{s:D2}" gives "03:07" for 187.5 seconds. Fractions of a second are dropped and a
	/// negative duration counts as zero.
	/// </summary>
	public static string FormatDuration(string format, float seconds)
	{
		long total = (long)Math.Max(0.0, Math.Floor(seconds));
		object[] values =
		{
			total / 86400,
			total / 3600,
			total / 3600 % 24,
			total / 60,
			total / 60 % 60,
			total,
			total % 60,
		};
		string indexed = DurationField.Replace(format, match => "{" + Array.IndexOf(DurationFields, match.Groups[1].Value) + match.Groups[2].Value);
		return string.Format(CultureInfo.InvariantCulture, indexed, values);
	}
}
