/*
 * Pairs a per-type capability check with reading an object from a SerialReader.
 */
using System;

namespace Halfling.Serialization
{
    public interface IGenericDeserializer
    {
        bool CanDeserialize(Serializer s, Type type);

        object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker);
    }
}
