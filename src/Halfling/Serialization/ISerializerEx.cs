namespace Halfling.Serialization
{
    /// <summary>
    /// A serializer for every format that also writes through the format-neutral SerialWriter.
    /// </summary>
    public interface ISerializerEx : ISerializer, IGenericSerializer
    {
    }
}
