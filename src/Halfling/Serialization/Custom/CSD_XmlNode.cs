/*
 * Places an XmlNode value directly into an XML document, and returns the document's node itself
 * when reading, so raw XML passes through.
 */
using System;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_XmlNode : IXmlSerializer, IXmlDeserializer
	{
		private CSD_XmlNode() {}
		
		public static readonly CSD_XmlNode Instance = new CSD_XmlNode();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(XmlNode)); }
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// ImportNode makes a deep copy owned by the target's document, which ReplaceChild
			// requires. The copy then takes the target node's place.
			node.ParentNode.ReplaceChild(node.OwnerDocument.ImportNode(obj as XmlNode, true), node);
		}
		
		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(XmlNode)); }
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			return node;
		}
	}
}
