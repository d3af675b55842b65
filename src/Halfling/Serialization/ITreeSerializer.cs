/*
 * Pairs a per-type capability check with writing an object into a tree-data INode.
 */
using System;
using Halfling.TreeData;

namespace Halfling.Serialization
{
    public interface ITreeSerializer
    {
        bool CanSerialize(Serializer s, Type type);

        void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker);
    }
}
