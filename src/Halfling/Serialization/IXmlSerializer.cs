/*
 * Pairs a per-type capability check with writing an object into an XmlNode.
 */
using System;
using System.Xml;

namespace Halfling.Serialization
{
    public interface IXmlSerializer
    {
        bool CanSerialize(Serializer s, Type type);

        void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker);
    }
}
