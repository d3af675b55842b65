/*
 * One piece of tree text: a name or value, a quoted string, a single punctuation mark, or a run of
 * whitespace. Tokens convert to and from strings freely, so nodes keep them as strings with a few
 * checks on top. The empty token stands for the end of the text and counts as insignificant.
 */
using System;

namespace Halfling.TreeData
{
	/// <summary>
	///  A piece of text read by the Tokenizer
	/// </summary>
	public class Token
	{
		private readonly string text;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="text">The text of the token</param>
		private Token(string text)
		{
			this.text = text;
		}

		/// <summary>
		///  Whether the token is a name: letters, digits and underscores only.
		/// </summary>
		public bool IsIdentifier
		{
			get
			{
				if (text.Length == 0)
					return false;

				foreach (char c in text)
				{
					if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_'))
						return false;
				}

				return true;
			}
		}

		/// <summary>
		///  Whether the token is whitespace only (the empty token included).
		/// </summary>
		public bool IsInsignificant
		{
			get
			{
				foreach (char c in text)
				{
					if (!Char.IsWhiteSpace(c))
						return false;
				}

				return true;
			}
		}

		/// <summary>
		///  Whether the token is a value: a plain word or a quoted string.
		/// </summary>
		internal bool IsValue
		{
			get { return text.Length > 0 && (text[0] == '"' || Tokenizer.IsPlain(text[0])); }
		}

		public override string ToString()
		{
			return text;
		}

		public static implicit operator string(Token token)
		{
			// Compared as objects, since == on a Token would convert it back to a string.
			return ((object)token == null) ? null : token.text;
		}

		public static implicit operator Token(string text)
		{
			return (text == null) ? null : new Token(text);
		}
	}
}
