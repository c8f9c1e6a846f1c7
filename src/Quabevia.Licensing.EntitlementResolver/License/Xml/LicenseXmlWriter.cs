/*
 * Serializes a license wrapped in Root to XML, signs it with the given certificate, validates it
 * with the license schema validator and saves it to the stream. The delegation variant signs with
 * a different SignXml flag and then adds a signing delegation element and its signature to the
 * root.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml
{
    public static class LicenseXmlWriter
    {
        public static void WriteToStream(this Schema.License license, X509Certificate2 signingCertificate, Stream stream)
        {
            var root = new Root
            {
                License = license
            };

            var serializer = new XmlSerializer(typeof(Root));

            var licenseDocument = new XmlDocument();

            // Serializing into memory and loading the result back gives an XmlDocument that can be
            // signed and edited in place.
            using (var memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, root);
                memoryStream.Position = 0;
                licenseDocument.Load(memoryStream);
            }

            licenseDocument.SignXml(signingCertificate, "Terms", false);

            // The validator trusts the signing certificate itself, and validation runs before Save
            // writes anything to the stream.
            var schemaValidator = new LicenseXmlSchemaValidator(signingCertificate);
            schemaValidator.ValidateSchema(licenseDocument);

            licenseDocument.Save(stream);
        }

        public static void WriteToStreamWithDelegation(this Schema.License license, X509Certificate2 signingCertificate, XmlElement signingDelegationXmlElement, XmlNode delegationSignature, Stream stream)
        {
            var root = new Root
            {
                License = license
            };

            var serializer = new XmlSerializer(typeof(Root));

            var licenseDocument = new XmlDocument();

            using (var memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, root);
                memoryStream.Position = 0;
                licenseDocument.Load(memoryStream);
            }

            licenseDocument.SignXml(signingCertificate, "Terms", true);

            // Nodes from another XmlDocument must be imported before they can be inserted. The
            // delegation element goes right after the root's first child.
            var importedDelegationElement = licenseDocument.ImportNode(signingDelegationXmlElement, true);
            licenseDocument.DocumentElement.InsertAfter(importedDelegationElement, licenseDocument.DocumentElement.FirstChild);

            // The delegation signature becomes the root's last child. Both nodes are added after
            // SignXml has run.
            var delegationSignatureElement = licenseDocument.ImportNode(delegationSignature, true);
            licenseDocument.DocumentElement.AppendChild(delegationSignatureElement);

            var schemaValidator = new LicenseXmlSchemaValidator(signingCertificate);
            schemaValidator.ValidateSchema(licenseDocument);

            licenseDocument.Save(stream);
        }
    }
}
