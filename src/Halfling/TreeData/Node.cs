/*
 * The abstract base of every node. It keeps the parent and the file the node was parsed into, and
 * answers the place of the node in the tree from them: the name and index come from the parent,
 * the depth and full path from walking up to the TreeFile. Paths are child names joined by '/',
 * with '.' for the node itself and '..' for its parent; in a list a child's name is its index.
 * MakeAtPath adds dummies for missing names and turns a dummy in the way into an empty group.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  Abstract base class for all nodes
	/// </summary>
	public abstract class Node : INode, INodeEx
	{
		private Parent parent;
		private TreeFile originalRoot;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// <param name="parent">The parent of this node</param>
		internal Node(Parent parent)
		{
			this.parent = parent;
			this.originalRoot = (parent != null) ? parent.FileRoot : null;
		}

		public Parent Parent { get { return parent; } }

		public virtual TreeFile FileRoot { get { return (parent != null) ? parent.FileRoot : null; } }

		public TreeFile OriginalRoot { get { return originalRoot; } }

		public string Name { get { return (parent != null) ? parent.NameOf(this) : string.Empty; } }

		public int Index { get { return (parent != null) ? parent.IndexOf(this) : -1; } }

		public virtual int FileDepth
		{
			get
			{
				if (parent == null || parent.FileDepth < 0)
					return -1;
				return parent.FileDepth + 1;
			}
		}

		public virtual string FullPath
		{
			get
			{
				string path = (parent != null) ? parent.FullPath : null;
				if (path == null)
					return null;
				// Children of the file root have their bare name as path.
				return (path == string.Empty) ? this.Name : path + "/" + this.Name;
			}
		}

		public abstract string GetDefiningText();

		public abstract string GetSignificantText();

		public abstract void WriteTo(TextWriter stream);

		public abstract void Format(IFormatter formatter);

		public INode FindAtPath(string path)
		{
			INode node;
			if (!this.TryFindAtPath(path, out node))
				throw new ArgumentException("No node found at path \"" + path + "\" relative to node at path \"" + this.FullPath + "\".");
			return node;
		}

		public INode MakeAtPath(string path)
		{
			INode node = this;
			return MakeAtPath(ref node, path);
		}

		public bool TryFindAtPath(string path, out INode node)
		{
			node = null;
			if (!Validator.ValidatePath(path))
				return false;

			INode current = this;
			foreach (string part in path.Split('/'))
			{
				string name = part.Trim();
				if (name == string.Empty || name == ".")
					continue;
				if (name == "..")
					current = current.Parent;
				else if (current is Parent)
					((Parent)current).TryGetNode(name, out current);
				else
					current = null;

				if (current == null)
					return false;
			}

			node = current;
			return true;
		}

		/// <summary>
		/// Whether the path is well formed and leads to a node from here.
		/// </summary>
		public bool ValidatePath(string path)
		{
			INode node;
			return this.TryFindAtPath(path, out node);
		}

		/// <summary>
		/// Makes the node at the given path relative to the given node, adding dummies for missing
		/// names. A dummy met on the way, the given node included, is replaced by an empty group;
		/// node then refers to that group.
		/// </summary>
		/// <param name="node">The node to start from</param>
		/// <param name="path">A valid path</param>
		/// <returns>The node at the path</returns>
		public static INode MakeAtPath(ref INode node, string path)
		{
			if (!Validator.ValidatePath(path))
				throw new ArgumentException("The path \"" + path + "\" is not valid.");

			INode current = node;
			foreach (string part in path.Split('/'))
			{
				string name = part.Trim();
				if (name == string.Empty || name == ".")
					continue;

				if (name == "..")
				{
					current = current.Parent;
					if (current == null)
						throw new ArgumentException("The path \"" + path + "\" leads above the file root.");
					continue;
				}

				if (current is Dummy)
				{
					bool isStart = current == node;
					current = current.Parent.LocalChildren.Replace(current, (current is IGroupedNode) ? current.Name + " = {}" : "{}")[0];
					if (isStart)
						node = current;
				}

				INode child;
				if (current is Group)
				{
					if (!((Group)current).TryGetNode(name, out child))
						child = ((Group)current).LocalChildren.Add(name + ";");
				}
				else if (current is List)
				{
					if (!((List)current).TryGetNode(name, out child))
						throw new ArgumentException("The list at path \"" + current.FullPath + "\" has no item \"" + name + "\".");
				}
				else
				{
					throw new ArgumentException("The node at path \"" + current.FullPath + "\" cannot hold children.");
				}
				current = child;
			}

			return current;
		}

		void INodeEx.setParent(Parent parent)
		{
			this.setParent(parent);
		}

		internal virtual void setParent(Parent parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Nothing calls a cache save, so the base writes nothing.
		/// </summary>
		internal virtual void writeToCache(BinaryWriter writer)
		{
		}
	}
}
