/*
 * Pairs a per-type capability check with writing an object to a SerialWriter.
 */
using System;

namespace Halfling.Serialization
{
    public interface IGenericSerializer
    {
        bool CanSerialize(Serializer s, Type type);

        void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker);
    }
}
