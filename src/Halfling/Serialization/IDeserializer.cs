namespace Halfling.Serialization
{
    /// <summary>
    /// Reads objects of accepted types in every format: binary, XML and tree data.
    /// </summary>
    public interface IDeserializer : IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
    {
    }
}
