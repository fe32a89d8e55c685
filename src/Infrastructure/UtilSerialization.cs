using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Teldetix.Utils
{
    /// <summary>
    /// DataContract XML to and from a string.
    /// </summary>
    public static class UtilSerialization
    {
        public static string SerializeDataContract<T>(T obj)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var stringWriter = new StringWriter();
            using (var xmlWriter = XmlWriter.Create(stringWriter))
            {
                serializer.WriteObject(xmlWriter, obj);
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// Throws on text that is not a serialised T.
        /// </summary>
        public static T DeserializeDataContract<T>(string data)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var xmlReader = XmlReader.Create(new StringReader(data)))
            {
                return (T)serializer.ReadObject(xmlReader);
            }
        }
    }
}
