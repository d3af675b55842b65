/*
 * Adapts an INode tree to the SerialReader interface. It keeps the node given at construction and
 * forwards every Read and Fill, with flags and tracker unchanged, to the Serializer's tree
 * methods, so every read starts from that same node.
 */
using System;
using Halfling.TreeData;

namespace Halfling.Serialization
{
	/// <summary>
	///  Reads serialized data from an INode tree
	/// </summary>
	public class TreeSerialReader : SerialReader
	{
		INode node;

		public TreeSerialReader(INode node)
		{
			this.node = node;
		}

		public override object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.TreeDeserialize(node, path, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public override T Fill<T>(Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.TreeFill(target, node, path, forceNoOption, progressTracker);
		}
	}
}
