using System;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	/// <summary>
	/// Handles uint values as four raw bytes in binary and as decimal text elsewhere.
	/// </summary>
	public class CSD_UInt32 : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_UInt32() {}
		
		public static readonly CSD_UInt32 Instance = new CSD_UInt32();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(uint)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			stream.Write((uint)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// The text is written with the current culture but read back with the invariant
			// culture.
			node.InnerXml = ((uint)obj).ToString();
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((uint)obj).ToString());
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(uint)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadUInt32();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// Negative values, or values above the uint range, throw OverflowException.
			return uint.Parse(node.InnerXml.Trim(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			// Only Field nodes are accepted. The value is not trimmed.
			if (node is TreeData.Field) return uint.Parse(((TreeData.Field)node).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			else throw new DeserializeException("Cannot read uint from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
