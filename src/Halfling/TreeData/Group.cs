/*
 * Abstract base of the grouping constructs (the file root and braced groups). Its children are
 * named and kept in the order they were read; a name is looked up by walking them. The body text
 * is the whitespace before the first child and then each child with the whitespace after it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for nodes whose children have names
	/// </summary>
	public abstract class Group : Parent
	{
		internal ChildCollection children;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="parent">The parent of this node</param>
		internal Group(Parent parent)
			: base(parent)
		{
			this.children = new ChildCollection(this);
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
			return ((IGroupedNode)node).Name;
		}

		public override int IndexOf(INode node)
		{
			return children.nodes.IndexOf(node);
		}

		public override bool TryGetNode(string name, out INode node)
		{
			foreach (INode child in children.nodes)
			{
				if (((IGroupedNode)child).Name == name)
				{
					node = child;
					return true;
				}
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
			foreach (INode child in children.nodes)
				names.Add(((IGroupedNode)child).Name);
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
				throw new KeyNotFoundException("No child named \"" + name + "\" in node at path \"" + this.FullPath + "\".");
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

		/// <summary>
		///  Called by a child before its name changes; names are unique in a group.
		/// </summary>
		internal void renameChild(string oldName, string newName)
		{
			if (this.Contains(newName))
				throw new ArgumentException("The name \"" + newName + "\" is already used in node at path \"" + this.FullPath + "\".");
		}
	}
}
