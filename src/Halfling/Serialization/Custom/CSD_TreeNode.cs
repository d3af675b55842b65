/*
 * Stores TreeData nodes inside a tree. Writing replaces the target node with the defining text of
 * the given node, and reading returns the node itself.
 */
using System;
using System.Reflection;

using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
	public class CSD_TreeNode : ITreeSerializer, ITreeDeserializer
	{
		private CSD_TreeNode() {}
		
		public static readonly CSD_TreeNode Instance = new CSD_TreeNode();
		
		/// <summary>
		/// IsAssignableFrom accepts INode and every type assignable to it, unlike the exact-type
		/// checks in the value converters.
		/// </summary>
		public bool CanSerialize(Serializer s, Type type) { return typeof(INode).IsAssignableFrom(type); }
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// The replacement goes through the parent's child list, so the target node needs a
			// parent.
			node.Parent.LocalChildren.Replace(node, ((INode)obj).GetDefiningText());
		}
		
		public bool CanDeserialize (Serializer s, Type type) { return typeof(INode).IsAssignableFrom(type); }
		
		public object Deserialize (Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			return node;
		}
	}
}
