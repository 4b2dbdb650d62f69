// Part of the maths stand-in (UnityEngine): number text as Unity prints it in vectors and colours.
using System.Globalization;

namespace UnityEngine
{
	internal static class NumberFormat
	{
		// Fixed-point text; a value that rounds to zero prints without a minus sign, as in Unity.
		internal static string Fixed(float value, string format)
		{
			string text = value.ToString(format, CultureInfo.InvariantCulture);
			if (text.StartsWith("-") && text.Trim('-', '0', '.') == "")
			{
				return text.Substring(1);
			}
			return text;
		}
	}
}
