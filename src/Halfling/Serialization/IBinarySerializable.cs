/*
 * Lets an object write itself to a BinaryWriter through the Serializer.
 */
using System.IO;

namespace Halfling.Serialization
{
    public interface IBinarySerializable
    {
        void Serialize(Serializer s, BinaryWriter stream, ProgressTracker progressTracker);
    }
}
