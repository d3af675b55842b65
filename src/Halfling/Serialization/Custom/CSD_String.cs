/*
 * Converts strings for binary streams, XML nodes and TreeData Fields. Binary uses BinaryWriter's
 * length-prefixed format. XML passes the text through StringTools.FormatString on writing and
 * StringTools.DeformatString on reading. TreeData stores the string unchanged. One shared
 * stateless Instance serves all callers.
 */
using System;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_String : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_String() {}
		
		public static readonly CSD_String Instance = new CSD_String();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(string)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			// Write puts an encoded length before the characters, and ReadString needs that length
			// to find where the string ends.
			stream.Write((string)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// InnerText is set rather than InnerXml, so characters such as < and & in the
			// formatted string are escaped instead of being parsed as markup.
			node.InnerText = StringTools.FormatString((string)obj, false);
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, (string)obj);
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(string)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadString();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			// The text is trimmed before DeformatString, which reverses the FormatString step
			// applied when writing.
			return StringTools.DeformatString(node.InnerText.Trim());
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			// The Field's Value is returned exactly as stored, matching the unformatted write.
			if (node is TreeData.Field) return ((TreeData.Field)node).Value;
			else throw new DeserializeException("Cannot read string from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
