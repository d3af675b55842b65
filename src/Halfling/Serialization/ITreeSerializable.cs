/*
 * Lets an object write itself into a tree-data INode through the Serializer.
 */
using Halfling.TreeData;

namespace Halfling.Serialization
{
    public interface ITreeSerializable
    {
        void Serialize(Serializer s, INode node, ProgressTracker progressTracker);
    }
}
