/*
 * One entry of an inheritance list: the path of a group, the whitespace after it and an optional
 * comma. Its parent is the node that inherits, and the path is read from that node's parent, so a
 * sibling group is named by its bare name.
 */
using System;

namespace Halfling.TreeData
{
	/// <summary>
	///  A reference in an inheritance list
	/// </summary>
	public class InheritenceReference : Reference
	{
		private Token insignificant1;
		private Token comma;

		internal InheritenceReference(Token path, Tokenizer tok, out Token out1, out Token out2)
			: base(null, path)
		{
			ChildCollection.readTerminator(tok, ",", out insignificant1, out comma, out out1, out out2);
		}

		internal override INode PathOrigin { get { return this.Parent.Parent; } }

		public override string GetDefiningText()
		{
			return (string)this.Path + (string)insignificant1 + (string)comma;
		}

		public override string GetSignificantText()
		{
			return (string)this.Path + (string)comma;
		}

		public override void WriteTo(System.IO.TextWriter stream)
		{
			stream.Write(this.GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			bool hasComma = (string)comma == ",";
			formatter.Format(this, ref insignificant1, ref hasComma);
			comma = hasComma ? "," : string.Empty;
		}
	}
}
