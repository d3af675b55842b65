/*
 * A named reference in a group: the name, whitespace, the equals sign, whitespace, an ampersand,
 * whitespace, the path, whitespace and an optional semicolon. The token constructor looks ahead
 * for the semicolon and hands any unused tokens back to the caller.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  A named reference within a group
	/// </summary>
	public class GroupedReference : Reference, IGroupedNode, IGroupedNodeEx, INode, INodeEx
	{
		private Group parent;
		private Token name;
		private Token insignificant1;
		private Token insignificant2;
		private Token insignificant3;
		private Token insignificant4;
		private Token semicolon;

		internal GroupedReference(Group parent, Token name, Token insignificant1, Token insignificant2, Token insignificant4, Token path, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, path)
		{
			this.parent = parent;
			// insignificant1 comes before the equals sign, insignificant2 after it and
			// insignificant4 after the ampersand.
			this.name = name;
			this.insignificant1 = insignificant1;
			this.insignificant2 = insignificant2;
			this.insignificant4 = insignificant4;
			ChildCollection.readTerminator(tok, ";", out insignificant3, out semicolon, out out1, out out2);
		}

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return (string)semicolon == ";"; }
			set { semicolon = value ? ";" : string.Empty; }
		}

		public override string GetDefiningText()
		{
			return (string)name + (string)insignificant1 + "=" + (string)insignificant2 + "&" + (string)insignificant4 + (string)this.Path + (string)insignificant3 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			return (string)name + "=&" + (string)this.Path + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(this.GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			bool hasTerminator = (string)semicolon == ";";
			formatter.Format(this, ref insignificant1, ref insignificant2, ref insignificant3, ref insignificant4, ref hasTerminator);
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
