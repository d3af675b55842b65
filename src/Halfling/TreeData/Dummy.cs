/*
 * Swaps a node in its parent for a dummy node, or returns it unchanged if it already is one. A
 * grouped node is replaced under its own name plus a semicolon and a listed node under a question
 * mark. The first element returned by the parent's LocalChildren.Replace is cast to Dummy, and the
 * ref overload writes that result back into the caller's variable.
 */
using System;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for Dummy nodes
	/// </summary>
	public abstract class Dummy : Node
	{
		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="parent">The parent of this node</param>
		internal Dummy(Parent parent)
			: base(parent)
		{
		}

		public static void Replace(ref INode oldNode)
		{
			oldNode = Replace(oldNode);
		}

		/// <summary>
		/// Replaces the given node by a dummy node and returns it
		/// </summary>
		/// <param name="oldNode">The node to be replaced</param>
		/// <returns></returns>
		public static Dummy Replace(INode oldNode)
		{
			if (!(oldNode is Dummy))
			{
				if (oldNode is IGroupedNode)
					return (Dummy)oldNode.Parent.LocalChildren.Replace(oldNode, oldNode.Name + ";")[0];
				else if (oldNode is IListedNode)
					return (Dummy)oldNode.Parent.LocalChildren.Replace(oldNode, "?")[0];
				else
					throw new Exception("Internal error: Unable to determine type of oldNode.");
			}
			else
				return (Dummy)oldNode;
		}
	}
}
