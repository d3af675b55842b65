/*
 * A named placeholder in a group, written as the name, whitespace and an optional semicolon.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  A named unassigned node within a group
	/// </summary>
	public class GroupedDummy : Dummy, IGroupedNode, IGroupedNodeEx, INode, INodeEx
	{
		private Group parent;
		private Token name;
		private Token insignificant1;
		private Token semicolon;

		internal GroupedDummy(Group parent, Token name, Token insignificant1, Token semicolon)
			: base(parent)
		{
			this.parent = parent;
			if (false == (name.IsIdentifier)) { throw new Exception("Internal error: The specified name token is not an identifier."); }
			this.name = name;
			this.insignificant1 = insignificant1;
			this.semicolon = semicolon;
		}

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return (string)semicolon == ";"; }
			set { semicolon = value ? ";" : string.Empty; }
		}

		public override string GetDefiningText()
		{
			// With name "a", spacing " " and ";" this gives "a ;", while the significant text
			// below drops the spacing and gives "a;".
			return (string)name + (string)insignificant1 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			return (string)name + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(this.GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			// The semicolon becomes a flag for the formatter, which may change it and the spacing,
			// and the token is rebuilt from the flag.
			bool hasTerminator = (string)semicolon == ";";
			formatter.Format(this, ref insignificant1, ref hasTerminator);
			semicolon = hasTerminator ? ";" : string.Empty;
		}

		public event EventHandler<EventArgs> NameChanged;

		public string Name
		{
			get { return name; }
			set
			{
				// An unchanged name skips the parent check, which would otherwise find this node
				// under that name and throw.
				if (value != (string)name)
				{
					Token token = value;
					if (false == token.IsIdentifier) { throw new ArgumentException("The specified name \"" + (string)token + "\" is not a valid identifier."); }
					// The parent throws if another child already has the new name, before the
					// field changes, so a failed rename keeps the old name.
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
