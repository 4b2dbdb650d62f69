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
	/// Parses JSON text. Returns null if the text is not valid JSON.
	/// </summary>
	public static object jsonDecode(string json)
	{
		if (json == null)
		{
			return null;
		}
		Parser parser = new Parser(json);
		object value;
		if (!parser.ParseValue(out value))
		{
			return null;
		}
		parser.SkipWhiteSpace();
		return parser.AtEnd ? value : null;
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

	private class Parser
	{
		private string mText;
		private int mIndex;

		public Parser(string text)
		{
			mText = text;
		}

		public bool AtEnd
		{
			get { return mIndex >= mText.Length; }
		}

		public void SkipWhiteSpace()
		{
			while (mIndex < mText.Length && char.IsWhiteSpace(mText[mIndex]))
			{
				mIndex++;
			}
		}

		public bool ParseValue(out object value)
		{
			value = null;
			SkipWhiteSpace();
			if (AtEnd)
			{
				return false;
			}
			char c = mText[mIndex];
			if (c == '{')
			{
				return ParseObject(out value);
			}
			if (c == '[')
			{
				return ParseArray(out value);
			}
			if (c == '"')
			{
				string text;
				bool ok = ParseString(out text);
				value = text;
				return ok;
			}
			if (c == '-' || char.IsDigit(c))
			{
				return ParseNumber(out value);
			}
			if (Word("true"))
			{
				value = true;
				return true;
			}
			if (Word("false"))
			{
				value = false;
				return true;
			}
			return Word("null");
		}

		private bool Word(string word)
		{
			if (string.CompareOrdinal(mText, mIndex, word, 0, word.Length) == 0)
			{
				mIndex += word.Length;
				return true;
			}
			return false;
		}

		private bool ParseObject(out object value)
		{
			Hashtable table = new Hashtable();
			value = table;
			mIndex++;
			SkipWhiteSpace();
			if (!AtEnd && mText[mIndex] == '}')
			{
				mIndex++;
				return true;
			}
			while (true)
			{
				SkipWhiteSpace();
				string key;
				if (AtEnd || mText[mIndex] != '"' || !ParseString(out key))
				{
					return false;
				}
				SkipWhiteSpace();
				if (AtEnd || mText[mIndex] != ':')
				{
					return false;
				}
				mIndex++;
				object item;
				if (!ParseValue(out item))
				{
					return false;
				}
				table[key] = item;
				SkipWhiteSpace();
				if (AtEnd)
				{
					return false;
				}
				char c = mText[mIndex++];
				if (c == '}')
				{
					return true;
				}
				if (c != ',')
				{
					return false;
				}
			}
		}

		private bool ParseArray(out object value)
		{
			ArrayList list = new ArrayList();
			value = list;
			mIndex++;
			SkipWhiteSpace();
			if (!AtEnd && mText[mIndex] == ']')
			{
				mIndex++;
				return true;
			}
			while (true)
			{
				object item;
				if (!ParseValue(out item))
				{
					return false;
				}
				list.Add(item);
				SkipWhiteSpace();
				if (AtEnd)
				{
					return false;
				}
				char c = mText[mIndex++];
				if (c == ']')
				{
					return true;
				}
				if (c != ',')
				{
					return false;
				}
			}
		}

		private bool ParseString(out string value)
		{
			StringBuilder text = new StringBuilder();
			value = null;
			mIndex++;
			while (mIndex < mText.Length)
			{
				char c = mText[mIndex++];
				if (c == '"')
				{
					value = text.ToString();
					return true;
				}
				if (c != '\\')
				{
					text.Append(c);
					continue;
				}
				if (AtEnd)
				{
					return false;
				}
				char escape = mText[mIndex++];
				switch (escape)
				{
					case '"': text.Append('"'); break;
					case '\\': text.Append('\\'); break;
					case '/': text.Append('/'); break;
					case 'b': text.Append('\b'); break;
					case 'f': text.Append('\f'); break;
					case 'n': text.Append('\n'); break;
					case 'r': text.Append('\r'); break;
					case 't': text.Append('\t'); break;
					case 'u':
						int code;
						if (mIndex + 4 > mText.Length ||
							!int.TryParse(mText.Substring(mIndex, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						{
							return false;
						}
						text.Append((char)code);
						mIndex += 4;
						break;
					default:
						return false;
				}
			}
			return false;
		}

		private bool ParseNumber(out object value)
		{
			int start = mIndex;
			while (mIndex < mText.Length && "+-0123456789.eE".IndexOf(mText[mIndex]) >= 0)
			{
				mIndex++;
			}
			double number;
			bool ok = double.TryParse(mText.Substring(start, mIndex - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			value = number;
			return ok;
		}
	}
}
