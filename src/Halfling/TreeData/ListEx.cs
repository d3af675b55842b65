/*
 * A list written with parentheses: an optional colon and inheritance list, the opening
 * parenthesis, the items and the closing parenthesis. The token constructor reads the items up to
 * and including the closing parenthesis.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for lists enclosed in parentheses
	/// </summary>
	public abstract class ListEx : List
	{
		private Token colon;
		private InheritenceList inheritenceList;
		private Token beginBracket;
		private Token endBracket;

		internal ListEx(Parent parent, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok)
			: base(parent)
		{
			if ((string)colon != ":" && (string)colon != string.Empty) { throw new Exception("Internal error: The specified colon token is not a colon or an empty string."); }
			if ((string)beginBracket != "(") { throw new Exception("Internal error: The specified beginBracket token is not an opening parenthesis."); }
			this.colon = colon;
			this.inheritenceList = inheritenceList;
			this.inheritenceList.setParent(this);
			this.beginBracket = beginBracket;

			this.children.Read(tok, ")");
			this.endBracket = ")";
		}

		public override string GetDefiningText()
		{
			return (string)colon + inheritenceList.GetDefiningText() + (string)beginBracket + base.GetDefiningText() + (string)endBracket;
		}

		public override string GetSignificantText()
		{
			return (string)colon + inheritenceList.GetSignificantText() + (string)beginBracket + base.GetSignificantText() + (string)endBracket;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write((string)colon);
			stream.Write(inheritenceList.GetDefiningText());
			stream.Write((string)beginBracket);
			base.WriteTo(stream);
			stream.Write((string)endBracket);
		}

		public override void Format(IFormatter formatter)
		{
			base.Format(formatter);
			bool hasColon = (string)colon == ":";
			formatter.Format(this, ref hasColon, ref children.leading);
			colon = (hasColon || inheritenceList.Count > 0) ? ":" : string.Empty;
			inheritenceList.Format(formatter);
		}
	}
}
