/*
 * Serializes a delegation inside a LicenseSigningDelegation wrapper, signs the resulting XML with
 * the given certificate, checks it with ValidateSchema and then writes it to the caller's stream.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml
{
    public static class SigningDelegationXmlWriter
    {
        public static void WriteToStream(this SigningDelegation delegation,
            X509Certificate2 signingCertificate,
            Stream stream)
        {
            var delegationXmlWrapper = new LicenseSigningDelegation
            {
                SigningDelegation = delegation
            };

            var serializer = new XmlSerializer(typeof(LicenseSigningDelegation));
            var document = new XmlDocument();
            using (var tmpStream = new MemoryStream())
            {
                serializer.Serialize(tmpStream, delegationXmlWrapper);
                // Rewinds after serializing, since Load reads from the current position, which is
                // at the end of the written data.
                tmpStream.Position = 0;
                document.Load(tmpStream);
            }

            // Signing comes before validation so the checked document includes the signature, and
            // the signature's reference uses the delegation's Id.
            document.SignXml(signingCertificate, delegation.Id, false);

            // Validate that the Xml complies to the official schema
            var validator = new SigningDelegationXmlSchemaValidator(signingCertificate);
            validator.ValidateSchema(document);

            // Save the signed delegation into the stream
            document.Save(stream);
        }
    }
}
