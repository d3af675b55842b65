/*
 * A data field that is an item of a list: the value, whitespace and an optional comma. The token
 * constructor looks ahead for the comma and hands any unused tokens back to the caller.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  A data field within a list
	/// </summary>
	public class ListedField : Field, IListedNode, IListedNodeEx
	{
		private List parent;
		private Token insignificant1;
		private Token comma;

		internal ListedField(List parent, Token value, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, value)
		{
			this.parent = parent;
			ChildCollection.readTerminator(tok, ",", out insignificant1, out comma, out out1, out out2);
		}

		bool IListedNodeEx.HasTerminatingComma
		{
			get { return comma == ","; }
			set { comma = value ? "," : string.Empty; }
		}

		public override string GetDefiningText()
		{
			return (string)this.ValueToken + (string)insignificant1 + (string)comma;
		}

		public override string GetSignificantText()
		{
			return (string)this.ValueToken + (string)comma;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(this.GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			bool hasComma = comma == ",";
			formatter.Format(this, ref insignificant1, ref hasComma);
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
