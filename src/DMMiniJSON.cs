using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// The studio's JSON reader and writer for save data. Objects read back as Hashtable, arrays as
/// ArrayList, numbers as double, plus string, bool and null.
/// </summary>
public static class DMMiniJSON
{
	/// <summary>
	/// Parses JSON text (MiniJSON reads it). Returns null if the text is not valid JSON.
	/// </summary>
	public static object jsonDecode(string json)
	{
		return MiniJSON.jsonDecode(json);
	}

	/// <summary>
	/// Writes a value as JSON: dictionaries as objects (keys as text), other collections as
	/// arrays, numbers, strings, bools, null, enums by name and anything else as its text.
	/// prettyPrint lays objects and arrays out over indented lines.
	/// </summary>
	public static string jsonEncode(object value, bool prettyPrint)
	{
		StringBuilder json = new StringBuilder();
		Encode(value, json, prettyPrint, 0);
		return json.ToString();
	}

	private static void Encode(object value, StringBuilder json, bool prettyPrint, int depth)
	{
		if (value == null)
		{
			json.Append("null");
		}
		else if (value is string)
		{
			EncodeString((string)value, json);
		}
		else if (value is bool)
		{
			json.Append((bool)value ? "true" : "false");
		}
		else if (value is Enum)
		{
			EncodeString(value.ToString(), json);
		}
		else if (value is float)
		{
			json.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
		}
		else if (value is double)
		{
			json.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
		}
		else if (value is IConvertible && IsNumber(value))
		{
			json.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
		else if (value is IDictionary)
		{
			IDictionary dictionary = (IDictionary)value;
			json.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in dictionary)
			{
				if (!first)
				{
					json.Append(',');
				}
				NewLine(json, prettyPrint, depth + 1);
				EncodeString(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), json);
				json.Append(prettyPrint ? ": " : ":");
				Encode(entry.Value, json, prettyPrint, depth + 1);
				first = false;
			}
			if (!first)
			{
				NewLine(json, prettyPrint, depth);
			}
			json.Append('}');
		}
		else if (value is IEnumerable)
		{
			json.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)value)
			{
				if (!first)
				{
					json.Append(',');
				}
				NewLine(json, prettyPrint, depth + 1);
				Encode(item, json, prettyPrint, depth + 1);
				first = false;
			}
			if (!first)
			{
				NewLine(json, prettyPrint, depth);
			}
			json.Append(']');
		}
		else
		{
			EncodeString(value.ToString(), json);
		}
	}

	private static bool IsNumber(object value)
	{
		switch (Type.GetTypeCode(value.GetType()))
		{
			case TypeCode.Byte:
			case TypeCode.SByte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
			case TypeCode.Decimal:
				return true;
		}
		return false;
	}

	private static void NewLine(StringBuilder json, bool prettyPrint, int depth)
	{
		if (prettyPrint)
		{
			json.Append('\n');
			json.Append('\t', depth);
		}
	}

	private static void EncodeString(string text, StringBuilder json)
	{
		json.Append('"');
		foreach (char c in text)
		{
			switch (c)
			{
				case '"': json.Append("\\\""); break;
				case '\\': json.Append("\\\\"); break;
				case '\b': json.Append("\\b"); break;
				case '\f': json.Append("\\f"); break;
				case '\n': json.Append("\\n"); break;
				case '\r': json.Append("\\r"); break;
				case '\t': json.Append("\\t"); break;
				default:
					if (c < ' ')
					{
						json.Append("\\u");
						json.Append(((int)c).ToString("x4"));
					}
					else
					{
						json.Append(c);
					}
					break;
			}
		}
		json.Append('"');
	}
}
