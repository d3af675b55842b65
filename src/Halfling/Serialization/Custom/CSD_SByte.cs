/*
 * Converts sbyte values for three kinds of storage: one byte in a binary stream, invariant-culture
 * decimal text in an XML node, and the same text in a TreeData Field. The exact-type checks in the
 * Can methods limit this converter to sbyte, and each overload casts obj straight to sbyte. One
 * shared stateless Instance serves every caller.
 */
using System;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_SByte : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_SByte() {}
		
		public static readonly CSD_SByte Instance = new CSD_SByte();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(sbyte)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			// The value is stored as one two's-complement byte, so -1 becomes 0xFF, and ReadSByte
			// turns that byte back into -1.
			stream.Write((sbyte)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			node.InnerXml = ((sbyte)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((sbyte)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(sbyte)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadSByte();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// The trimmed text must lie between -128 and 127. For example, "200" makes sbyte.Parse
			// throw.
			return sbyte.Parse(node.InnerXml.Trim(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			// A node that is not a Field raises DeserializeException, and the message gives its
			// full path.
			if (node is TreeData.Field) return sbyte.Parse(((TreeData.Field)node).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			else throw new DeserializeException("Cannot read sbyte from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
