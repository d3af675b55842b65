namespace Halfling.Serialization
{
    /// <summary>
    /// A deserializer for every format that also reads through the format-neutral SerialReader.
    /// </summary>
    public interface IDeserializerEx : IDeserializer, IGenericDeserializer
    {
    }
}
