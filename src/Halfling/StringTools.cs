/*
 * Converts between raw string values and their quoted text form. FormatString wraps a value in
 * double quotes and escapes quotes, backslashes and control characters when the value contains
 * whitespace or one of those characters, or when forced. DeformatString reverses this for C-style
 * quoted text and also accepts verbatim text starting with @ and a quote, in which a doubled quote
 * stands for one. Unquoted input only has its surrounding whitespace trimmed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Halfling
{
	/// <summary>
	///  String formatting functions
	/// </summary>
	static class StringTools
	{
		/// <summary>
		///  Removes any start and end quotes as well as verbatim string markers
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string DeformatString(string s)
		{
			string trimmed = s.Trim();
			if (trimmed.StartsWith("@\"") && trimmed.EndsWith("\""))
			{
				// Drops the leading @ and quote and the closing quote. For @"a""b", 7 characters
				// long, Substring(2, 4) keeps a""b, and collapsing the doubled quote gives a"b.
				trimmed = trimmed.Substring(2, trimmed.Length - 3);
				trimmed = trimmed.Replace("\"\"", "\"");
				return trimmed;
			}
			else if (trimmed.StartsWith("\"") && trimmed.EndsWith("\""))
			{
				StringReader reader = new StringReader(trimmed);
				StringBuilder result = new StringBuilder(trimmed.Length);

				// Several quoted runs separated by whitespace are joined, so "ab" "cd" yields
				// abcd; any other character between runs throws.
				bool inString = false;
				while (reader.Peek() != -1)
				{
					char c = (char)reader.Read();

					if (inString)
					{
						if (c == '\"')
						{
							inString = false;
						}
						else if (c == '\\')
						{
							// The escape letter is lowered first, so a backslash followed by N
							// works like one followed by n.
							c = Char.ToLower((char)reader.Read());
							if (c == '\"')
								result.Append('\"');
							else if (c == '\\')
								result.Append('\\');
							else if (c == 'a')
								result.Append('\x07');
							else if (c == 'b')
								result.Append('\x08');
							else if (c == 'f')
								result.Append('\x0C');
							else if (c == 'n')
								result.Append('\n');
							else if (c == 'r')
								result.Append('\r');
							else if (c == 't')
								result.Append('\t');
							else if (c == 'v')
								result.Append('\x0B');
							else
								throw new ArgumentException("Escape sequence \"\\" + c + "\" not recognized in string \"" + s + "\".");
						}
						else
						{
							// Only a raw line feed is rejected; a raw carriage return or tab
							// inside quotes is copied as is.
							if (c == '\n')
								throw new ArgumentException("Carriage return characters are not permitted inside of quoted regions in string \"" + s + "\".");
							result.Append(c);
						}
					}
					else
					{
						if (c == '\"')
						{
							inString = true;
						}
						else if (!Char.IsWhiteSpace(c))
							throw new ArgumentException("Only whitespace characters are allowed outside of quoted regions in string \"" + s + "\".");
					}
				}

				return result.ToString();
			}
			else
			{
				return trimmed;
			}
		}

		/// <summary>
		///  Encloses the given string in quotes and escapes it if needed
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string FormatString(string s, bool forceFormat)
		{
			// For example, a b becomes "a b" because of its space, while ab comes back unchanged.
			// The empty string is also returned bare unless forceFormat is set.
			if (ShouldFormat(s) || forceFormat)
			{
				StringBuilder result = new StringBuilder(s.Length);
				result.Append("\"");
				foreach (var c in s)
				{
					if (c == '\"')
						result.Append("\\\"");
					else if (c == '\\')
						result.Append("\\\\");
					else if (c == '\x07')
						result.Append("\\a");
					else if (c == '\x08')
						result.Append("\\b");
					else if (c == '\x0C')
						result.Append("\\f");
					else if (c == '\n')
						result.Append("\\n");
					else if (c == '\r')
						result.Append("\\r");
					else if (c == '\t')
						result.Append("\\t");
					else if (c == '\x0B')
						result.Append("\\v");
					else
						result.Append(c);
				}
				result.Append("\"");
				return result.ToString();
			}
			else
			{
				return s;
			}
		}

		/// <summary>
		///  Determines if a given string should be enclosed in quotes
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		static bool ShouldFormat(IEnumerable<char> s)
		{
			foreach (var c in s)
			{
				// Char.IsWhiteSpace already covers tab, line feed, vertical tab, form feed and
				// carriage return, so bell, backspace, quote and backslash are the real additions
				// here.
				if (Char.IsWhiteSpace(c) || c == '\x07' || c == '\x08' ||
					c == '\t' || c == '\n' || c == '\x0B' || c == '\x0C' ||
					c == '\r' || c == '\"' || c == '\\')
				{
					return true;
				}
			}

			return false;
		}
	}
}
