namespace Halfling.Serialization
{
    /// <summary>
    /// Writes objects of accepted types in every format: binary, XML and tree data.
    /// </summary>
    public interface ISerializer : IBinarySerializer, IXmlSerializer, ITreeSerializer
    {
    }
}
