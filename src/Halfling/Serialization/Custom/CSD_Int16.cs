/*
 * Converts short values for three kinds of storage: two little-endian bytes in a binary stream,
 * invariant-culture decimal text in an XML node, and the same text in a TreeData Field. Each form
 * is read back only by its matching Deserialize overload, so the writer and the reader must use
 * the same form. The private constructor limits the class to one shared Instance.
 */
using System;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_Int16 : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_Int16() {}
		
		public static readonly CSD_Int16 Instance = new CSD_Int16();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(short)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			stream.Write((short)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// The invariant culture keeps the minus sign and digits the same on every machine, so
			// "-1200" written here parses back the same way anywhere.
			node.InnerXml = ((short)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((short)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(short)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadInt16();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// The text is trimmed first. Values outside -32768 to 32767 make short.Parse throw
			// instead of wrapping around.
			return short.Parse(node.InnerXml.Trim(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			// A node that is not a Field is rejected with DeserializeException, and the message
			// names the node's path.
			if (node is TreeData.Field) return short.Parse(((TreeData.Field)node).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			else throw new DeserializeException("Cannot read short from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
