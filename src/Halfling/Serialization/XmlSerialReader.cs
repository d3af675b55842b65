/*
 * Adapts an XmlNode to the SerialReader interface. Every Read and Fill is forwarded, with all its
 * flags and the progress tracker unchanged, to the Serializer's Xml methods together with the node
 * kept from construction.
 */
using System;
using Halfling.TreeData;
using System.Xml;

namespace Halfling.Serialization
{
	/// <summary>
	///  Reads serialized data from an Xml tree
	/// </summary>
	public class XmlSerialReader : SerialReader
	{
		XmlNode node;

		public XmlSerialReader(XmlNode node)
		{
			this.node = node;
		}

		public override object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.XmlDeserialize(node, path, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public override T Fill<T>(Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.XmlFill(target, node, path, forceNoOption, progressTracker);
		}
	}
}
