/*
 * Converts byte values to and from three forms: one raw byte in a binary stream, decimal text
 * inside an XML node, and the value of a TreeData Field. The private constructor and the stateless
 * static Instance mean that every caller shares one converter. CanSerialize and CanDeserialize
 * accept only the exact byte type, and the Serialize overloads cast obj straight to byte on the
 * strength of that check.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_Byte : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_Byte() {}
		
		public static readonly CSD_Byte Instance = new CSD_Byte();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(byte)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			stream.Write((byte)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			node.InnerXml = ((byte)obj).ToString();
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((byte)obj).ToString());
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(byte)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadByte();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// Whitespace around the XML text is trimmed before parsing. Text outside 0 to 255,
			// such as "256", makes byte.Parse throw.
			return byte.Parse(node.InnerXml.Trim(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			// Only a Field node carries a value. Any other node kind raises DeserializeException,
			// and the message gives the node's full path.
			if (node is TreeData.Field) return byte.Parse(((TreeData.Field)node).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			else throw new DeserializeException("Cannot read byte from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
