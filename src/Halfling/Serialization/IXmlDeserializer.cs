/*
 * Pairs a per-type capability check with reading an object from an XmlNode.
 */
using System;
using System.Xml;

namespace Halfling.Serialization
{
    public interface IXmlDeserializer
    {
        bool CanDeserialize(Serializer s, Type type);

        object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker);
    }
}
