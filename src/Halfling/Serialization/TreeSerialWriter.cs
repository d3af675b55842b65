/*
 * Adapts an INode tree to the SerialWriter interface. Each Write or Dump first resolves the
 * constructor's path with FindAtPath on the stored node. It then hands that node and the call's
 * own path argument, a separate value, to the Serializer's tree methods.
 */
using System;
using Halfling.TreeData;

namespace Halfling.Serialization
{
	/// <summary>
	///  Writes data into an INode tree
	/// </summary>
	public class TreeSerialWriter : SerialWriter
	{
		INode node;
		string path;

		public TreeSerialWriter(INode node, string path)
		{
			this.node = node;
			this.path = path;
		}

		public override void Write(Serializer s, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			s.TreeSerialize(node.FindAtPath(this.path), path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker)
		{
			s.TreeDump(obj, node.FindAtPath(this.path), path, progressTracker);
		}
	}
}
