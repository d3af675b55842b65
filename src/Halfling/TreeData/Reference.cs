/*
 * Abstract base of references: nodes that hold the path of another node instead of a value. The
 * path is read from the node that holds the reference, so a sibling is named by its bare name.
 */
using System;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for Reference nodes
	/// </summary>
	public abstract class Reference : Node
	{
		private Token path;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="parent">The parent of this node</param>
		/// <param name="path">The path token</param>
		internal Reference(Parent parent, Token path)
			: base(parent)
		{
			if (!path.IsValue || ((string)path)[0] == '"') { throw new FormatException("Unexpected \"" + (string)path + "\" where a path was expected."); }
			this.path = path;
		}

		/// <summary>
		///  The path of the referenced node.
		/// </summary>
		internal Token Path { get { return path; } }

		/// <summary>
		///  The node the path is read from.
		/// </summary>
		internal virtual INode PathOrigin { get { return this.Parent; } }

		/// <summary>
		///  Follows the reference, and any reference it leads to, to a node that is not one.
		/// </summary>
		public INode FindFinalTarget()
		{
			INode node = this;
			while (node is Reference)
			{
				Reference reference = (Reference)node;
				node = reference.PathOrigin.FindAtPath(reference.path);
			}
			return node;
		}
	}
}
