using System.Xml.Serialization;

namespace Melradex.Services.Basic.ResponseStructs
{
    /// <summary>
    /// A key/value pair that writes and reads itself as XML.
    /// </summary>
    public interface ISerializableKeyValuePair : IXmlSerializable
    {
        string Key { get; set; }

        object Value { get; set; }
    }
}
