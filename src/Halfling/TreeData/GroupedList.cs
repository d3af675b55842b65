/*
 * Holds one named list and rebuilds its exact source text from the name, spacing, optional equals
 * sign, the base list body, trailing spacing and optional semicolon. The token constructor checks
 * the leading tokens, lets the base read the body, then looks ahead for a semicolon and hands any
 * unused tokens back to the caller. Renaming tells the parent before the stored name changes, then
 * raises NameChanged.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	/// An instance of GroupedList represents a named list within
	/// a Tree.  The name may be referenced directly by parent constructs.
	/// </summary>
	public class GroupedList : ListEx, IGroupedNode, IGroupedNodeEx, INode, INodeEx
	{
		private Group parent;
		private Token name;
		private Token insignificant1;
		private Token equals;
		private Token insignificant2;
		private Token insignificant3;
		private Token semicolon;

		internal GroupedList(Group parent, Token name, Token insignificant1, Token equals, Token insignificant2, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, colon, inheritenceList, beginBracket, tok)
		{
			this.parent = parent;
			if (false == (name.IsIdentifier)) { throw new Exception("Internal error: The specified name token is not an identifier."); }
			if (false == (insignificant1.IsInsignificant)) { throw new Exception("Internal error: The specified insignificant1 token is not insignificant."); }
			// The equals token may be empty, so a name followed straight by the body is accepted.
			if ((string)equals != "=" && (string)equals != string.Empty) { throw new Exception("Internal error: The specified equals token is not an equals sign or an empty string."); }
			if (false == (insignificant2.IsInsignificant)) { throw new Exception("Internal error: The specified insignificant2 token is not insignificant."); }
			this.name = name;
			this.insignificant1 = insignificant1;
			this.equals = equals;
			this.insignificant2 = insignificant2;

			// One token of lookahead, an optional spacing token and then the next token, decides
			// whether a semicolon belongs to this list.
			Token token = tok.Read();
			Token terminator;
			if (token.IsInsignificant)
			{
				terminator = token;
				token = tok.Read();
			}
			else
			{
				terminator = string.Empty;
			}

			// Example: spacing then ";" after the body are both kept here and out1 and out2 are
			// null. Spacing then an identifier leaves this list with empty spacing and semicolon
			// and passes both tokens out for the caller to handle.
			if ((string)token == ";")
			{
				out1 = null;
				out2 = null;

				insignificant3 = terminator;
				semicolon = token;
			}
			else
			{
				out1 = terminator;
				out2 = token;

				insignificant3 = string.Empty;
				semicolon = string.Empty;
			}
		}

		#region IGroupedNodeEx

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return (string)semicolon == ";"; }
			set { semicolon = value ? ";" : string.Empty; }
		}

		#endregion IGroupedNodeEx

		public override string GetDefiningText()
		{
			return (string)name + (string)insignificant1 + (string)equals + (string)insignificant2 + base.GetDefiningText() + (string)insignificant3 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			// Leaves out the three spacing tokens, so lists that differ only in whitespace give
			// the same text.
			return (string)name + (string)equals + base.GetSignificantText() + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write((string)name);
			stream.Write((string)insignificant1);
			stream.Write((string)equals);
			stream.Write((string)insignificant2);
			base.WriteTo(stream);
			stream.Write((string)insignificant3);
			stream.Write((string)semicolon);
		}

		public override void Format(IFormatter formatter)
		{
			base.Format(formatter);
			// The formatter works on a flag, so the semicolon token becomes a bool and is rebuilt
			// from it afterwards.
			bool hasTerminator = (string)semicolon == ";";
			formatter.Format(this, ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref hasTerminator);
			if (hasTerminator)
			{
				semicolon = ";";
			}
			else
			{
				semicolon = string.Empty;
			}
		}

		public event EventHandler<EventArgs> NameChanged;

		public string Name
		{
			get { return name; }
			set
			{
				if (value != (string)name)
				{
					// The name is checked before the parent is told, so an invalid name throws
					// with nothing changed. The parent receives the old name while the field still
					// holds it.
					Token token = value;
					if (false == token.IsIdentifier) { throw new ArgumentException("The specified name \"" + (string)token + "\" is not a valid identifier."); }
					parent.renameChild(name, value);
					this.name = token;
					this.invokeNameChanged();
				}
			}
		}

		public Group Parent { get { return parent; } }

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (Group)parent;
		}

		private void invokeNameChanged()
		{
			// Raises the event only when at least one handler is attached.
			if (null != NameChanged)
			{
				NameChanged(this, EventArgs.Empty);
			}
		}
	}
}
