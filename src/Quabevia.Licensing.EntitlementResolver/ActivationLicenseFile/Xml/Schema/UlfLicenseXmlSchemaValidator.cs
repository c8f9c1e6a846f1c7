/*
 * Sets up the schema validator for license files: the constructor passes the trusted certificate
 * to the base and registers the built-in license schema and the XML signature schema, and the
 * overrides name License as the signed element and locate its id.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema
{
    public class UlfLicenseXmlSchemaValidator : XmlSchemaValidator
    {
        public UlfLicenseXmlSchemaValidator(X509Certificate2 trustedCertificate) :
            base(trustedCertificate)
        {
            AddSchema(SchemaUtility.BuiltInUlfSchema);
            AddSchema(SchemaUtility.BuiltInXmlDsigSchema);
        }

        protected override string SignedTagName => "License";

        protected override string GetSignatureReferenceId(XmlDocument xmlDoc)
        {
            // Matches by local name, so any namespace prefix is accepted; yields null when no
            // License element carries an "id" attribute.
            return xmlDoc.SelectSingleNode($"//*[local-name()='{SignedTagName}'][@id]")?.Attributes?["id"].Value;
        }

        System.Predicate<XmlDocument> m_ExtraValidation;
    }
}
