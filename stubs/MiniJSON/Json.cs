// Stand-in for MiniJSON (small JSON reader/writer, not served here): objects are Dictionary<string, object>,
// arrays List<object>, integers long, other numbers double; malformed text gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				int index = 0;
				return _ParseValue(json, ref index);
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			var builder = new StringBuilder();
			_WriteValue(obj, builder);
			return builder.ToString();
		}

		private static void _SkipWhite(string json, ref int index)
		{
			while (index < json.Length && char.IsWhiteSpace(json[index]))
				index++;
		}

		private static char _Peek(string json, ref int index)
		{
			_SkipWhite(json, ref index);
			if (index >= json.Length)
				throw new FormatException("Unexpected end of JSON");
			return json[index];
		}

		private static void _Expect(string json, ref int index, char c)
		{
			if (_Peek(json, ref index) != c)
				throw new FormatException("Expected '" + c + "' at " + index);
			index++;
		}

		private static object _ParseValue(string json, ref int index)
		{
			char c = _Peek(json, ref index);
			switch (c)
			{
				case '{': return _ParseObject(json, ref index);
				case '[': return _ParseArray(json, ref index);
				case '"': return _ParseString(json, ref index);
				case 't': _ParseWord(json, ref index, "true"); return true;
				case 'f': _ParseWord(json, ref index, "false"); return false;
				case 'n': _ParseWord(json, ref index, "null"); return null;
			}
			if (c == '-' || char.IsDigit(c))
				return _ParseNumber(json, ref index);
			throw new FormatException("Unexpected '" + c + "' at " + index);
		}

		private static Dictionary<string, object> _ParseObject(string json, ref int index)
		{
			var table = new Dictionary<string, object>();
			_Expect(json, ref index, '{');
			if (_Peek(json, ref index) == '}')
			{
				index++;
				return table;
			}
			while (true)
			{
				if (_Peek(json, ref index) != '"')
					throw new FormatException("Expected a key at " + index);
				string key = _ParseString(json, ref index);
				_Expect(json, ref index, ':');
				table[key] = _ParseValue(json, ref index);
				char c = _Peek(json, ref index);
				index++;
				if (c == '}')
					return table;
				if (c != ',')
					throw new FormatException("Expected ',' or '}' at " + (index - 1));
			}
		}

		private static List<object> _ParseArray(string json, ref int index)
		{
			var array = new List<object>();
			_Expect(json, ref index, '[');
			if (_Peek(json, ref index) == ']')
			{
				index++;
				return array;
			}
			while (true)
			{
				array.Add(_ParseValue(json, ref index));
				char c = _Peek(json, ref index);
				index++;
				if (c == ']')
					return array;
				if (c != ',')
					throw new FormatException("Expected ',' or ']' at " + (index - 1));
			}
		}

		private static string _ParseString(string json, ref int index)
		{
			_Expect(json, ref index, '"');
			var builder = new StringBuilder();
			while (true)
			{
				if (index >= json.Length)
					throw new FormatException("Unterminated string");
				char c = json[index++];
				if (c == '"')
					return builder.ToString();
				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}
				if (index >= json.Length)
					throw new FormatException("Unterminated string");
				c = json[index++];
				switch (c)
				{
					case '"':
					case '\\':
					case '/': builder.Append(c); break;
					case 'b': builder.Append('\b'); break;
					case 'f': builder.Append('\f'); break;
					case 'n': builder.Append('\n'); break;
					case 'r': builder.Append('\r'); break;
					case 't': builder.Append('\t'); break;
					case 'u':
						int code;
						if (index + 4 > json.Length || !int.TryParse(json.Substring(index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
							throw new FormatException("Bad \\u escape at " + index);
						builder.Append((char)code);
						index += 4;
						break;
					default: throw new FormatException("Bad escape at " + index);
				}
			}
		}

		private static object _ParseNumber(string json, ref int index)
		{
			int start = index;
			// A number containing 'e' or 'E' is read as a double here, unlike MiniJSON, which
			// makes a long of any number without a dot, so that "1e3" gives the long 0 there.
			bool isInteger = true;
			while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0)
			{
				if (json[index] == '.' || json[index] == 'e' || json[index] == 'E')
					isInteger = false;
				index++;
			}
			string text = json.Substring(start, index - start);
			long integer;
			if (isInteger && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
				return integer;
			double number;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return number;
			throw new FormatException("Bad number '" + text + "'");
		}

		private static void _ParseWord(string json, ref int index, string word)
		{
			if (string.CompareOrdinal(json, index, word, 0, word.Length) != 0)
				throw new FormatException("Expected '" + word + "' at " + index);
			index += word.Length;
		}

		private static void _WriteValue(object value, StringBuilder builder)
		{
			if (value == null)
				builder.Append("null");
			else if (value is string)
				_WriteString((string)value, builder);
			else if (value is bool)
				builder.Append((bool)value ? "true" : "false");
			else if (value is char)
				_WriteString(value.ToString(), builder);
			else if (value is IDictionary)
			{
				var dict = (IDictionary)value;
				bool first = true;
				builder.Append('{');
				foreach (DictionaryEntry entry in dict)
				{
					if (!first)
						builder.Append(',');
					_WriteString(entry.Key.ToString(), builder);
					builder.Append(':');
					_WriteValue(entry.Value, builder);
					first = false;
				}
				builder.Append('}');
			}
			else if (value is IEnumerable)
			{
				bool first = true;
				builder.Append('[');
				foreach (object item in (IEnumerable)value)
				{
					if (!first)
						builder.Append(',');
					_WriteValue(item, builder);
					first = false;
				}
				builder.Append(']');
			}
			else if (value is float)
				builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			else if (value is double || value is decimal)
				builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
				builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			else
				_WriteString(value.ToString(), builder);
		}

		private static void _WriteString(string text, StringBuilder builder)
		{
			builder.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						else
							builder.Append(c);
						break;
				}
			}
			builder.Append('"');
		}
	}
}
