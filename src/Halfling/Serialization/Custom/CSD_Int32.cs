/*
 * Converts int values between their boxed form and three stored forms: four little-endian bytes,
 * invariant-culture decimal text in XML, and the same text in a TreeData Field. CanSerialize and
 * CanDeserialize match only typeof(int) exactly, so enum types and other integer types fall to
 * other converters. One stateless Instance is shared.
 */
using System;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_Int32 : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_Int32() {}
		
		public static readonly CSD_Int32 Instance = new CSD_Int32();

		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(int)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			stream.Write((int)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			node.InnerXml = ((int)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((int)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(int)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadInt32();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// Trimming lets indented XML such as " 42 " parse as 42. Text beyond the int range,
			// such as "3000000000", makes int.Parse throw an OverflowException.
			return int.Parse(node.InnerXml.Trim(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			// Only Field nodes hold a value. Other node kinds raise DeserializeException, with the
			// node's full path in the message.
			if (node is TreeData.Field) return int.Parse(((TreeData.Field)node).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			else throw new DeserializeException("Cannot read int from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
