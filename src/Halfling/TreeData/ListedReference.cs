/*
 * A reference that is an item of a list: an ampersand, whitespace, the path, whitespace and an
 * optional comma. The token constructor looks ahead for the comma and hands any unused tokens back
 * to the caller.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  A reference within a list
	/// </summary>
	public class ListedReference : Reference, IListedNode, IListedNodeEx
	{
		private List parent;
		private Token insignificant1;
		private Token insignificant2;
		private Token comma;

		internal ListedReference(List parent, Token insignificant1, Token path, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, path)
		{
			this.parent = parent;
			this.insignificant1 = insignificant1;
			ChildCollection.readTerminator(tok, ",", out insignificant2, out comma, out out1, out out2);
		}

		bool IListedNodeEx.HasTerminatingComma
		{
			get { return comma == ","; }
			set { comma = value ? "," : string.Empty; }
		}

		public override string GetDefiningText()
		{
			return "&" + (string)insignificant1 + (string)this.Path + (string)insignificant2 + (string)comma;
		}

		public override string GetSignificantText()
		{
			return "&" + (string)this.Path + (string)comma;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(this.GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			bool hasComma = comma == ",";
			formatter.Format(this, ref insignificant1, ref insignificant2, ref hasComma);
			comma = hasComma ? "," : string.Empty;
		}

		public List Parent { get { return parent; } }

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (List)parent;
		}
	}
}
