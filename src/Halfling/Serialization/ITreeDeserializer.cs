/*
 * Pairs a per-type capability check with building an object from a tree-data INode.
 */
using System;
using Halfling.TreeData;

namespace Halfling.Serialization
{
    public interface ITreeDeserializer
    {
        bool CanDeserialize(Serializer s, Type type);

        object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker);
    }
}
