/*
 * Lets an object write itself into an XmlNode through the Serializer.
 */
using System.Xml;

namespace Halfling.Serialization
{
    public interface IXmlSerializable
    {
        void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker);
    }
}
