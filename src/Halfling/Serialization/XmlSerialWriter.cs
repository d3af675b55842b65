/*
 * Adapts an XmlNode to the SerialWriter interface. Unlike the tree writer it stores no path: it
 * passes its node directly to the Serializer's Xml serialize and dump methods, along with the
 * call's path.
 */
using System;
using Halfling.TreeData;
using System.Xml;

namespace Halfling.Serialization
{
	/// <summary>
	///  Writes data into an Xml tree
	/// </summary>
	public class XmlSerialWriter : SerialWriter
	{
		XmlNode node;

		public XmlSerialWriter(XmlNode node)
		{
			this.node = node;
		}

		public override void Write(Serializer s, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			s.XmlSerialize(node, path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker)
		{
			s.XmlDump(obj, node, path, progressTracker);
		}
	}
}
