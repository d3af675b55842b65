/*
 * Abstract base of the list constructs. Its children have no names of their own: the name of a
 * child is its index, so "0" is the first item. Replace swaps a node for a new list of a given
 * number of items, dummies unless their texts are given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for nodes whose children are addressed by index
	/// </summary>
	public abstract class List : Parent
	{
		internal ChildCollection children;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="parent">The parent of this node</param>
		internal List(Parent parent)
			: base(parent)
		{
			this.children = new ChildCollection(this);
		}

		/// <summary>
		/// Replaces the given node by a list and returns it.
		/// </summary>
		/// <param name="oldNode">The node to be replaced</param>
		/// <param name="count">The number of items</param>
		/// <param name="texts">The text of each item, or null for dummies</param>
		/// <returns>The new list</returns>
		public static List Replace(INode oldNode, int count, string[] texts)
		{
			string[] items = new string[count];
			for (int n = 0; n < count; n++)
				items[n] = (texts == null) ? "?" : texts[n];

			string body = "(" + string.Join(", ", items) + ")";

			if (oldNode is IGroupedNode)
				return (List)oldNode.Parent.LocalChildren.Replace(oldNode, oldNode.Name + " = " + body)[0];
			else if (oldNode is IListedNode)
				return (List)oldNode.Parent.LocalChildren.Replace(oldNode, body)[0];
			else
				throw new Exception("Internal error: Unable to determine type of oldNode.");
		}

		public override string GetBodyText()
		{
			return children.GetText(false);
		}

		public override string GetDefiningText()
		{
			return children.GetText(false);
		}

		public override string GetSignificantText()
		{
			return children.GetText(true);
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(children.GetText(false));
		}

		public override void Format(IFormatter formatter)
		{
			Token[] bodyInsignificants = children.FormatChildren(formatter);
			formatter.Format(this, bodyInsignificants);
			children.insignificants = new List<Token>(bodyInsignificants);
		}

		public override bool Contains(INode node)
		{
			return children.nodes.Contains(node);
		}

		public override bool Contains(string name)
		{
			INode node;
			return this.TryGetNode(name, out node);
		}

		public override string NameOf(INode node)
		{
			return this.IndexOf(node).ToString(CultureInfo.InvariantCulture);
		}

		public override int IndexOf(INode node)
		{
			return children.nodes.IndexOf(node);
		}

		public override bool TryGetNode(string name, out INode node)
		{
			int index;
			if (int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < children.nodes.Count)
			{
				node = children.nodes[index];
				return true;
			}

			node = null;
			return false;
		}

		public override void CopyTo(INode[] array, int arrayIndex)
		{
			children.nodes.CopyTo(array, arrayIndex);
		}

		public override int Count { get { return children.nodes.Count; } }

		public override ICollection<string> GetNames()
		{
			List<string> names = new List<string>();
			for (int n = 0; n < children.nodes.Count; n++)
				names.Add(n.ToString(CultureInfo.InvariantCulture));
			return names;
		}

		protected override IEnumerator<INode> getEnumerator()
		{
			return children.nodes.GetEnumerator();
		}

		protected override INode getNodeNamed(string name)
		{
			INode node;
			if (!this.TryGetNode(name, out node))
				throw new KeyNotFoundException("No item \"" + name + "\" in node at path \"" + this.FullPath + "\".");
			return node;
		}

		protected override INode getNodeAt(int index)
		{
			return children.nodes[index];
		}

		protected override ChildCollection getLocalChildren()
		{
			return children;
		}
	}
}
