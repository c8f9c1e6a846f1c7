using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Quabevia.Licensing.EntitlementResolver.Xml
{
    public static class XmlUtils
    {
        /// <summary>
        /// Serializes the value with XmlSerializer and loads the output as an XmlDocument.
        /// Serialization problems surface as InvalidOperationException.
        /// </summary>
        public static XmlDocument ConvertToXmlDoc<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var document = new XmlDocument { XmlResolver = null };
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, value);
                stream.Position = 0;
                document.Load(stream);
            }
            return document;
        }
    }
}
