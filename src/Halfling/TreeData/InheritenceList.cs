/*
 * The list of groups a group or list inherits from, written after a colon and before the opening
 * bracket: entries are paths separated by whitespace or commas. It keeps the whitespace before the
 * first entry (or before the bracket when there are none) and after each entry. It is not a child
 * of the node it belongs to; the node sets itself as its parent.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Halfling.TreeData
{
	/// <summary>
	///  An inheritance list
	/// </summary>
	public class InheritenceList
	{
		private Parent parent;
		private Token insignificant1;
		private List<InheritenceReference> entries = new List<InheritenceReference>();
		private List<Token> insignificants = new List<Token>();

		/// <summary>
		///  Makes an empty inheritance list.
		/// </summary>
		internal InheritenceList()
		{
			this.insignificant1 = string.Empty;
		}

		/// <summary>
		///  Reads the entries after a colon up to the opening bracket, which is handed out.
		/// </summary>
		internal InheritenceList(Tokenizer tok, out Token beginBracket)
		{
			Token ws;
			Token next = ChildCollection.readSignificant(tok, out ws);
			this.insignificant1 = ws;

			while ((string)next != "{" && (string)next != "(")
			{
				if (!next.IsValue || ((string)next)[0] == '"')
					throw new FormatException("Unexpected \"" + (string)next + "\" in an inheritance list.");

				Token out1, out2;
				entries.Add(new InheritenceReference(next, tok, out out1, out out2));
				if (out2 == null)
				{
					next = ChildCollection.readSignificant(tok, out ws);
				}
				else
				{
					ws = out1;
					next = out2;
				}
				insignificants.Add(ws);
			}

			beginBracket = next;
		}

		/// <summary>
		///  The group or list that inherits.
		/// </summary>
		public Parent Parent { get { return parent; } }

		/// <summary>
		///  The number of entries.
		/// </summary>
		public int Count { get { return entries.Count; } }

		internal void setParent(Parent parent)
		{
			this.parent = parent;
			foreach (InheritenceReference entry in entries)
				entry.setParent(parent);
		}

		internal string GetDefiningText()
		{
			return getText(false);
		}

		internal string GetSignificantText()
		{
			return getText(true);
		}

		private string getText(bool significant)
		{
			StringBuilder text = new StringBuilder();
			if (!significant)
				text.Append((string)insignificant1);

			for (int n = 0; n < entries.Count; n++)
			{
				string entry = significant ? entries[n].GetSignificantText() : entries[n].GetDefiningText();
				if (text.Length > 0 && Tokenizer.IsPlain(text[text.Length - 1]))
					text.Append(",");
				text.Append(entry);
				if (!significant)
					text.Append((string)insignificants[n]);
			}

			return text.ToString();
		}

		internal void Format(IFormatter formatter)
		{
			foreach (InheritenceReference entry in entries)
				entry.Format(formatter);

			Token[] bodyInsignificants = insignificants.ToArray();
			formatter.Format(this, ref insignificant1, bodyInsignificants);
			insignificants = new List<Token>(bodyInsignificants);
		}
	}
}
