/*
 * Splits tree text into tokens. Whitespace runs come back as insignificant tokens, so text that is
 * written back from the tokens keeps its layout. Each of the marks { } ( ) = ; , : & ? is a token on
 * its own, a quoted string (plain or verbatim with @) is one token, and any other run of characters
 * is one plain token. At the end of the text Read returns the empty token, again and again.
 */
using System;
using System.IO;
using System.Text;

namespace Halfling.TreeData
{
	/// <summary>
	///  Reads tokens from tree text
	/// </summary>
	public class Tokenizer
	{
		private const string marks = "{}()=;,:&?";

		private readonly string text;
		private int position;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="text">The text to read</param>
		public Tokenizer(string text)
		{
			this.text = text;
		}

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="reader">The reader whose remaining text is read</param>
		public Tokenizer(TextReader reader)
			: this(reader.ReadToEnd())
		{
		}

		/// <summary>
		///  Reads the next token, or the empty token at the end of the text.
		/// </summary>
		public Token Read()
		{
			if (position >= text.Length)
				return string.Empty;

			int start = position;
			char c = text[position];

			if (Char.IsWhiteSpace(c))
			{
				while (position < text.Length && Char.IsWhiteSpace(text[position]))
					position++;
			}
			else if (marks.IndexOf(c) >= 0)
			{
				position++;
			}
			else if (c == '"' || (c == '@' && position + 1 < text.Length && text[position + 1] == '"'))
			{
				// A backslash escapes the next character in a plain string; in a verbatim string
				// a doubled quote stands for one and does not end it.
				bool verbatim = c == '@';
				position += verbatim ? 2 : 1;
				while (true)
				{
					if (position >= text.Length)
						throw new FormatException("Unterminated string starting at character " + start + ".");
					char d = text[position++];
					if (d == '\\' && !verbatim)
						position++;
					else if (d == '"' && verbatim && position < text.Length && text[position] == '"')
						position++;
					else if (d == '"')
						break;
				}
			}
			else
			{
				while (position < text.Length && IsPlain(text[position]))
					position++;
			}

			return text.Substring(start, position - start);
		}

		/// <summary>
		///  Whether the character belongs in a plain token; two plain characters side by side
		///  are read as one token.
		/// </summary>
		internal static bool IsPlain(char c)
		{
			return !Char.IsWhiteSpace(c) && c != '"' && marks.IndexOf(c) < 0;
		}
	}
}
