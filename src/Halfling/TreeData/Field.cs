/*
 * Abstract base of data fields: nodes holding one value token. The value is written with
 * StringTools.FormatString, quoted whenever it would not read back as one plain token, and read
 * with DeformatString. Replace swaps a node in its parent for a field holding the given value,
 * as "name = value;" in a group and "value," in a list.
 */
using System;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for Field nodes
	/// </summary>
	public abstract class Field : Node
	{
		private Token value;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="parent">The parent of this node</param>
		/// <param name="value">The value token</param>
		internal Field(Parent parent, Token value)
			: base(parent)
		{
			if (!value.IsValue) { throw new Exception("Internal error: The specified value token is not a value."); }
			this.value = value;
		}

		/// <summary>
		///  The value of the field, unquoted.
		/// </summary>
		public string Value { get { return StringTools.DeformatString(value); } }

		/// <summary>
		///  The value token as written.
		/// </summary>
		internal Token ValueToken { get { return value; } }

		/// <summary>
		/// Replaces the given node by a field holding the given value and returns it
		/// </summary>
		/// <param name="oldNode">The node to be replaced</param>
		/// <param name="value">The value of the new field</param>
		/// <returns>The new field</returns>
		public static Field Replace(INode oldNode, string value)
		{
			bool plain = value.Length > 0;
			foreach (char c in value)
				plain &= Tokenizer.IsPlain(c);
			string text = StringTools.FormatString(value, !plain);

			if (oldNode is IGroupedNode)
				return (Field)oldNode.Parent.LocalChildren.Replace(oldNode, oldNode.Name + " = " + text + ";")[0];
			else if (oldNode is IListedNode)
				return (Field)oldNode.Parent.LocalChildren.Replace(oldNode, text + ",")[0];
			else
				throw new Exception("Internal error: Unable to determine type of oldNode.");
		}
	}
}
