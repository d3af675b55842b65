/*
 * Lets an object write itself to a SerialWriter through the Serializer.
 */
namespace Halfling.Serialization
{
    public interface IGenericSerializable
    {
        void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker);
    }
}
