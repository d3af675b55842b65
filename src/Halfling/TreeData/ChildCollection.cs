/*
 * Holds the children of a group or list in order, with the whitespace before the first child and
 * after each child, and reads them from tokens. A group's children start with a name; a list's
 * children are bare items. Replace parses text in the owner's context and puts the nodes it gives
 * in place of a node, keeping the whitespace around. When children are written back, a separator
 * is put between two of them only where their texts would otherwise run into one token.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Halfling.TreeData
{
	/// <summary>
	///  The children of a group or a list
	/// </summary>
	public class ChildCollection
	{
		private Parent owner;
		internal List<INode> nodes = new List<INode>();
		/// <summary>
		///  The whitespace after each child, one per child.
		/// </summary>
		internal List<Token> insignificants = new List<Token>();
		/// <summary>
		///  The whitespace before the first child (or the whole body when there is none).
		/// </summary>
		internal Token leading = string.Empty;

		internal ChildCollection(Parent owner)
		{
			this.owner = owner;
		}

		public INode this[int index] { get { return nodes[index]; } }

		/// <summary>
		///  Parses the text in the context of the owner and puts the nodes it gives in place of
		///  the given node.
		/// </summary>
		/// <param name="node">A child of the owner</param>
		/// <param name="text">The text of zero or more children</param>
		/// <returns>The new nodes</returns>
		public INode[] Replace(INode node, string text)
		{
			int index = nodes.IndexOf(node);
			if (index < 0)
				throw new ArgumentException("The node to replace is not a child of this node.");

			ChildCollection parsed = parse(text);
			Token after = insignificants[index];
			nodes.RemoveAt(index);
			insignificants.RemoveAt(index);
			((INodeEx)node).setParent(null);

			insert(index, parsed, after);
			return parsed.nodes.ToArray();
		}

		/// <summary>
		///  Parses the text in the context of the owner and appends the first node it gives.
		/// </summary>
		internal INode Add(string text)
		{
			ChildCollection parsed = parse(text);
			insert(nodes.Count, parsed, string.Empty);
			return parsed.nodes[0];
		}

		private ChildCollection parse(string text)
		{
			ChildCollection parsed = new ChildCollection(owner);
			parsed.Read(new Tokenizer(text), string.Empty);
			return parsed;
		}

		private void insert(int index, ChildCollection parsed, Token after)
		{
			// The parsed text's leading whitespace joins the whitespace before the place, and the
			// whitespace that followed the old node comes after the new ones.
			if (index == 0)
				leading = (string)leading + (string)parsed.leading;
			else
				insignificants[index - 1] = (string)insignificants[index - 1] + (string)parsed.leading;

			if (parsed.nodes.Count == 0)
			{
				if (index == 0)
					leading = (string)leading + (string)after;
				else
					insignificants[index - 1] = (string)insignificants[index - 1] + (string)after;
				return;
			}

			int last = parsed.insignificants.Count - 1;
			parsed.insignificants[last] = (string)parsed.insignificants[last] + (string)after;
			nodes.InsertRange(index, parsed.nodes);
			insignificants.InsertRange(index, parsed.insignificants);
		}

		/// <summary>
		///  Reads children up to and including the end token ("}", ")" or the empty token for the
		///  end of the text).
		/// </summary>
		internal void Read(Tokenizer tok, string end)
		{
			Token ws;
			Token next = readSignificant(tok, out ws);
			leading = ws;

			while ((string)next != end)
			{
				if ((string)next == string.Empty)
					throw new FormatException("Unexpected end of text; \"" + end + "\" expected.");

				Token out1, out2;
				if (owner is List)
					nodes.Add(readListed((List)owner, next, tok, out out1, out out2));
				else
					nodes.Add(readGrouped((Group)owner, next, tok, out out1, out out2));

				if (out2 == null)
				{
					next = readSignificant(tok, out ws);
				}
				else
				{
					ws = out1;
					next = out2;
				}
				insignificants.Add(ws);
			}
		}

		/// <summary>
		///  Reads a token, skipping one whitespace token which is handed out (or the empty token).
		/// </summary>
		internal static Token readSignificant(Tokenizer tok, out Token ws)
		{
			Token next = tok.Read();
			if (next.IsInsignificant && (string)next != string.Empty)
			{
				ws = next;
				return tok.Read();
			}
			ws = string.Empty;
			return next;
		}

		private static INode readGrouped(Group parent, Token name, Tokenizer tok, out Token out1, out Token out2)
		{
			if (!name.IsIdentifier)
				throw new FormatException("Unexpected \"" + (string)name + "\" where a name was expected.");

			Token insignificant1;
			Token next = readSignificant(tok, out insignificant1);

			if ((string)next == ";")
			{
				out1 = null;
				out2 = null;
				return new GroupedDummy(parent, name, insignificant1, next);
			}
			if ((string)next != "=" && (string)next != "{" && (string)next != "(" && (string)next != ":")
			{
				// A name alone is a dummy without semicolon; what follows belongs to the caller.
				out1 = insignificant1;
				out2 = next;
				return new GroupedDummy(parent, name, string.Empty, string.Empty);
			}

			Token equals = string.Empty;
			Token insignificant2 = string.Empty;
			if ((string)next == "=")
			{
				equals = next;
				next = readSignificant(tok, out insignificant2);

				if ((string)next == "&")
				{
					Token insignificant4;
					Token path = readSignificant(tok, out insignificant4);
					return new GroupedReference(parent, name, insignificant1, insignificant2, insignificant4, path, tok, out out1, out out2);
				}
			}

			Token colon;
			InheritenceList inheritenceList = readInheritence(tok, ref next, out colon);

			if ((string)next == "{")
				return new GroupedGroup(parent, name, insignificant1, equals, insignificant2, colon, inheritenceList, next, tok, out out1, out out2);
			if ((string)next == "(")
				return new GroupedList(parent, name, insignificant1, equals, insignificant2, colon, inheritenceList, next, tok, out out1, out out2);
			if ((string)equals == "=" && (string)colon == string.Empty && next.IsValue)
				return new GroupedField(parent, name, insignificant1, insignificant2, next, tok, out out1, out out2);

			throw new FormatException("Unexpected \"" + (string)next + "\" after \"" + (string)name + "\".");
		}

		/// <summary>
		///  Reads the inheritance list that a ":" in next starts, leaving next on the token after it;
		///  without a ":", an empty list and an empty colon.
		/// </summary>
		private static InheritenceList readInheritence(Tokenizer tok, ref Token next, out Token colon)
		{
			if ((string)next == ":")
			{
				colon = next;
				return new InheritenceList(tok, out next);
			}
			colon = string.Empty;
			return new InheritenceList();
		}

		private static INode readListed(List parent, Token next, Tokenizer tok, out Token out1, out Token out2)
		{
			Token colon;
			InheritenceList inheritenceList = readInheritence(tok, ref next, out colon);

			if ((string)next == "{")
				return new ListedGroup(parent, colon, inheritenceList, next, tok, out out1, out out2);
			if ((string)next == "(")
				return new ListedList(parent, colon, inheritenceList, next, tok, out out1, out out2);
			if ((string)colon != string.Empty)
				throw new FormatException("Unexpected \"" + (string)next + "\" after an inheritance list.");
			if ((string)next == "?")
				return new ListedDummy(parent, tok, out out1, out out2);
			if ((string)next == "&")
			{
				Token insignificant1;
				Token path = readSignificant(tok, out insignificant1);
				return new ListedReference(parent, insignificant1, path, tok, out out1, out out2);
			}
			if (next.IsValue)
				return new ListedField(parent, next, tok, out out1, out out2);

			throw new FormatException("Unexpected \"" + (string)next + "\" in a list.");
		}

		/// <summary>
		///  Reads an optional terminator (";" or ",") after a node: the whitespace before it and
		///  the terminator itself come back, or empty tokens with the tokens read handed out.
		/// </summary>
		internal static void readTerminator(Tokenizer tok, string terminator, out Token insignificant, out Token mark, out Token out1, out Token out2)
		{
			Token ws;
			Token next = readSignificant(tok, out ws);
			if ((string)next == terminator)
			{
				insignificant = ws;
				mark = next;
				out1 = null;
				out2 = null;
			}
			else
			{
				insignificant = string.Empty;
				mark = string.Empty;
				out1 = ws;
				out2 = next;
			}
		}

		/// <summary>
		///  The text of the children, with the whitespace unless only the significant text is
		///  asked for.
		/// </summary>
		internal string GetText(bool significant)
		{
			StringBuilder text = new StringBuilder();
			if (!significant)
				text.Append((string)leading);

			string separator = (owner is List) ? "," : ";";
			for (int n = 0; n < nodes.Count; n++)
			{
				string child = significant ? nodes[n].GetSignificantText() : nodes[n].GetDefiningText();
				if (text.Length > 0 && child.Length > 0 && Tokenizer.IsPlain(text[text.Length - 1]) && Tokenizer.IsPlain(child[0]))
					text.Append(separator);
				text.Append(child);
				if (!significant)
					text.Append((string)insignificants[n]);
			}

			return text.ToString();
		}

		/// <summary>
		///  Formats the children and then the whitespace of the body.
		/// </summary>
		internal Token[] FormatChildren(IFormatter formatter)
		{
			foreach (INode node in nodes)
				node.Format(formatter);
			return insignificants.ToArray();
		}
	}
}
