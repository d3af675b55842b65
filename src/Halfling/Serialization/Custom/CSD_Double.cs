/*
 * Converts double values for binary streams, XML nodes and TreeData Fields. Text is written with
 * the invariant culture, so the decimal separator is a period on every machine. Both text readers
 * also accept a trailing percent sign and divide the number by 100. One stateless shared Instance
 * serves all callers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

using Halfling.Serialization;

namespace Halfling.Serialization.Custom
{
	public class CSD_Double : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer
	{
		private CSD_Double() {}
		
		public static readonly CSD_Double Instance = new CSD_Double();
		
		public bool CanSerialize(Serializer s, Type type) { return (type == typeof(double)); }
		
		public void Serialize (Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			stream.Write((double)obj);
		}
		
		public void Serialize (Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// Writing never adds a percent sign, so a value read from "25%" is written back out as
			// "0.25".
			node.InnerXml = ((double)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		
		public void Serialize (Serializer s, TreeData.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			TreeData.Field.Replace(node, ((double)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
		}

		public bool CanDeserialize (Serializer s, Type type) { return (type == typeof(double)); }
		
		public object Deserialize (Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return stream.ReadDouble();
		}
		
		public object Deserialize (Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			string n = node.InnerXml.Trim();
			// A trailing % marks a percentage. For "25%", the sign is stripped, 25 is parsed and
			// then divided by 100 to give 0.25. Text without the sign is parsed unchanged.
			bool isPercent = n.EndsWith("%");
			if (isPercent) n = n.Substring(0, n.Length - 1);
			double f = double.Parse(n, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			if (isPercent) f /= 100.0;
			return f;
		}
		
		public object Deserialize (Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker)
		{
			if (node is TreeData.Field)
			{
				// This follows the same percentage rule as the XML reader, but the Field value is
				// not trimmed. A space after the % sign therefore stops the sign from being
				// recognised.
				string n = ((TreeData.Field)node).Value;
				bool isPercent = n.EndsWith("%");
				if (isPercent) n = n.Substring(0, n.Length - 1);
				double f = double.Parse(n, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				if (isPercent) f /= 100.0;
				return f;
			}
			else throw new DeserializeException("Cannot read double from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
