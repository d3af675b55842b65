/*
 * A named data field in a group: the name, whitespace, the equals sign, whitespace, the value,
 * whitespace and an optional semicolon. The token constructor looks ahead for the semicolon and
 * hands any unused tokens back to the caller.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  A named data field within a group
	/// </summary>
	public class GroupedField : Field, IGroupedNode, IGroupedNodeEx, INode, INodeEx
	{
		private Group parent;
		private Token name;
		private Token insignificant1;
		private Token insignificant2;
		private Token insignificant3;
		private Token semicolon;

		internal GroupedField(Group parent, Token name, Token insignificant1, Token insignificant2, Token value, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, value)
		{
			this.parent = parent;
			this.name = name;
			// insignificant1 comes before the equals sign and insignificant2 after it.
			this.insignificant1 = insignificant1;
			this.insignificant2 = insignificant2;
			ChildCollection.readTerminator(tok, ";", out insignificant3, out semicolon, out out1, out out2);
		}

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return (string)semicolon == ";"; }
			set { semicolon = value ? ";" : string.Empty; }
		}

		public override string GetDefiningText()
		{
			return (string)name + (string)insignificant1 + "=" + (string)insignificant2 + (string)this.ValueToken + (string)insignificant3 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			return (string)name + "=" + (string)this.ValueToken + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(this.GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			bool hasTerminator = (string)semicolon == ";";
			// The formatter's first token is the one after the equals sign, its second the one
			// before it.
			formatter.Format(this, ref insignificant2, ref insignificant1, ref insignificant3, ref hasTerminator);
			semicolon = hasTerminator ? ";" : string.Empty;
		}

		public event EventHandler<EventArgs> NameChanged;

		public string Name
		{
			get { return name; }
			set
			{
				if (value != (string)name)
				{
					Token token = value;
					if (false == token.IsIdentifier) { throw new ArgumentException("The specified name \"" + (string)token + "\" is not a valid identifier."); }
					parent.renameChild(name, value);
					this.name = token;
					if (null != NameChanged)
						NameChanged(this, EventArgs.Empty);
				}
			}
		}

		public Group Parent { get { return parent; } }

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (Group)parent;
		}
	}
}
