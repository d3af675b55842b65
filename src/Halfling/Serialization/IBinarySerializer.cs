/*
 * Pairs a per-type capability check with writing a given object to a BinaryWriter.
 */
using System;
using System.IO;

namespace Halfling.Serialization
{
    public interface IBinarySerializer
    {
        bool CanSerialize(Serializer s, Type type);

        void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker);
    }
}
