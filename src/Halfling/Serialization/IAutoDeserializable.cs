/*
 * Declares one callback method that receives the Serializer as its only argument.
 */
namespace Halfling.Serialization
{
    public interface IAutoDeserializable
    {
        void AfterAutoDeserialize(Serializer s);
    }
}
