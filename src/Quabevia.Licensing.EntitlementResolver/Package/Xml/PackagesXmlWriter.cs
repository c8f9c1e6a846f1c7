/*
 * Wraps a package access control list in a Root object and serializes it to an XmlDocument through
 * a memory stream. It then signs the document with the given certificate, validates it against the
 * package schemas using that same certificate, and saves it to the caller's stream.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.Xml;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;
using System.Security.Cryptography.X509Certificates;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml
{
    public static class PackagesXmlWriter
    {
        public static string RemoveBOM(string xml)
        {
            // Everything before the first '<' is dropped, for example a leading byte order mark;
            // when there is no '<', or it is already first, the string is returned unchanged.
            int i = xml.IndexOf('<');
            if (i > 0)
            {
                xml = xml.Substring(i, xml.Length - i);
            }
            return xml;
        }

        public static void WriteToStream(this PackageAccessControlList packageAccessControlList, X509Certificate2 signingCertificate, Stream stream)
        {
            var root = new Root
            {
                PackageAccessControlList = packageAccessControlList
            };

            var serializer = new XmlSerializer(typeof(Root));

            var xml = new XmlDocument();
            using (var memStream = new MemoryStream())
            {
                serializer.Serialize(memStream, root);

                // Rewinds the stream so that Load reads the serialized bytes from the start rather
                // than from the end.
                memStream.Position = 0;
                xml.Load(memStream);
            }

            xml.SignXml(signingCertificate, "Terms", false);

            var schemaValidator = new PackagesXmlSchemaValidator(signingCertificate);
            // Validation runs after signing, so the signature element is part of the checked
            // document; the output stream is written only once this call returns.
            schemaValidator.ValidateSchema(xml);

            xml.Save(stream);
        }
    }
}
