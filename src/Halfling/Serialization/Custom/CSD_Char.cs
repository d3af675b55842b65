/*
 * Converts char values for binary, XML and TreeData storage. Both text forms hold the character's
 * UTF-16 code as a decimal number rather than the character itself. One stateless shared Instance
 * serves all callers.
 */
using System;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_Char : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_Char() {}
		
		public static readonly CSD_Char Instance = new CSD_Char();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(char)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			stream.Write((char)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// The cast to ushort writes the numeric code, so 'A' becomes "65". Because of this, a
			// space or tab character survives the Trim when the value is read back.
			node.InnerXml = ((ushort)((char)obj)).ToString();
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((ushort)((char)obj)).ToString());
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(char)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			// ReadChar decodes one character with the BinaryReader's encoding, so the number of
			// bytes it consumes depends on how the reader and writer were created.
			return stream.ReadChar();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// The number is parsed and then cast back to char, so "65" returns 'A'.
			return (char)ushort.Parse(node.InnerXml.Trim());
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			if (node is TreeData.Field) return (char)ushort.Parse(((TreeData.Field)node).Value);
			else throw new DeserializeException("Cannot read char from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
