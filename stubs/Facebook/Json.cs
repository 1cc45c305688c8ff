// Stand-in for the Facebook SDK's MiniJSON helper: JSON text to and from plain objects
// (Dictionary<string, object>, List<object>, long, double, string, bool, null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			int pos = 0;
			try
			{
				return ParseValue(json, ref pos);
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
			{
				return null; // text that isn't JSON: the library answers null
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
			{
				pos++;
			}
		}

		static object ParseValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			char c = s[pos];
			if (c == '{')
			{
				Dictionary<string, object> obj = new Dictionary<string, object>();
				pos++;
				SkipSpace(s, ref pos);
				while (s[pos] != '}')
				{
					SkipSpace(s, ref pos);
					string key = ParseString(s, ref pos);
					SkipSpace(s, ref pos);
					pos++; // ':'
					obj[key] = ParseValue(s, ref pos);
					SkipSpace(s, ref pos);
					if (s[pos] == ',')
					{
						pos++;
					}
				}
				pos++;
				return obj;
			}
			if (c == '[')
			{
				List<object> list = new List<object>();
				pos++;
				SkipSpace(s, ref pos);
				while (s[pos] != ']')
				{
					list.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (s[pos] == ',')
					{
						pos++;
					}
				}
				pos++;
				return list;
			}
			if (c == '"')
			{
				return ParseString(s, ref pos);
			}
			int start = pos;
			while (pos < s.Length && ",}] \t\r\n".IndexOf(s[pos]) < 0)
			{
				pos++;
			}
			string word = s.Substring(start, pos - start);
			switch (word)
			{
				case "true": return true;
				case "false": return false;
				case "null": return null;
			}
			// Unlike MiniJSON, this stub reads a number with an exponent but no point, such as
			// 1e5, as the double 100000. MiniJSON reads any number without a point through
			// Int64.TryParse, so it gives 0 for such a number or a bad one. Here a number that
			// won't parse throws, and Deserialize then returns null for the whole text.
			if (word.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
			{
				return long.Parse(word, CultureInfo.InvariantCulture);
			}
			return double.Parse(word, CultureInfo.InvariantCulture);
		}

		static string ParseString(string s, ref int pos)
		{
			StringBuilder sb = new StringBuilder();
			pos++;
			while (s[pos] != '"')
			{
				char c = s[pos++];
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				c = s[pos++];
				switch (c)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
						pos += 4;
						break;
					default: sb.Append(c); break;
				}
			}
			pos++;
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object obj)
		{
			if (obj == null)
			{
				sb.Append("null");
			}
			else if (obj is string || obj is char)
			{
				sb.Append('"');
				foreach (char c in obj.ToString())
				{
					switch (c)
					{
						case '"': sb.Append("\\\""); break;
						case '\\': sb.Append("\\\\"); break;
						case '\n': sb.Append("\\n"); break;
						case '\r': sb.Append("\\r"); break;
						case '\t': sb.Append("\\t"); break;
						default:
							if (c < ' ')
							{
								sb.Append("\\u").Append(((int)c).ToString("x4"));
							}
							else
							{
								sb.Append(c);
							}
							break;
					}
				}
				sb.Append('"');
			}
			else if (obj is bool b)
			{
				sb.Append(b ? "true" : "false");
			}
			else if (obj is IDictionary dict)
			{
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in dict)
				{
					if (!first)
					{
						sb.Append(',');
					}
					first = false;
					Write(sb, e.Key.ToString());
					sb.Append(':');
					Write(sb, e.Value);
				}
				sb.Append('}');
			}
			else if (obj is IEnumerable list)
			{
				sb.Append('[');
				bool first = true;
				foreach (object item in list)
				{
					if (!first)
					{
						sb.Append(',');
					}
					first = false;
					Write(sb, item);
				}
				sb.Append(']');
			}
			else if (obj is IFormattable f)
			{
				sb.Append(f.ToString(null, CultureInfo.InvariantCulture));
			}
			else
			{
				Write(sb, obj.ToString());
			}
		}
	}
}
