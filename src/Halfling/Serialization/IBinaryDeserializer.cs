/*
 * Pairs a per-type capability check with reading an object from a BinaryReader, with progress
 * tracking.
 */
using System;
using System.IO;

namespace Halfling.Serialization
{
    public interface IBinaryDeserializer
    {
        bool CanDeserialize(Serializer s, Type type);

        object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker);
    }
}
