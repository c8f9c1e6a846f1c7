/*
 * Checks signing-delegation XML against the built-in entitlements and xmldsig schemas, passing the
 * trusted certificate to the base validator, and then requires the document to hold exactly one
 * SigningDelegation element.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;
using XmlSchemaValidator = Quabevia.Licensing.EntitlementResolver.Xml.XmlSchemaValidator;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml
{
    public class SigningDelegationXmlSchemaValidator : XmlSchemaValidator
    {
        public SigningDelegationXmlSchemaValidator(X509Certificate2 trustedCertificate) : base(trustedCertificate)
        {
            // The xmldsig schema is also needed because signed documents carry a standard
            // Signature element.
            AddSchema(SchemaUtility.BuiltInEntitlementsSchema);
            AddSchema(SchemaUtility.BuiltInXmlDsigSchema);
        }

        /// <summary>
        /// nameof gives "SigningDelegation", the same name TryValidateModel searches for, so
        /// renaming the class changes both.
        /// </summary>
        protected override string SignedTagName => nameof(SigningDelegation);

        /// <summary>
        /// Only counts SigningDelegation elements anywhere in the document, without reading their
        /// content: one passes, while zero or two fail.
        /// </summary>
        protected override bool TryValidateModel(XmlDocument xmlDoc, out string errorMessage)
        {
            try
            {
                // Single rejects zero or several SigningDelegation elements. The exception becomes
                // an error message instead of propagating.
                xmlDoc.GetElementsByTagName(nameof(SigningDelegation)).Cast<XmlElement>().Single();
            }
            catch (InvalidOperationException e)
            {
                errorMessage = $"XML tag parsing failed: SigningDelegation ({e.Message})";
                return false;
            }

            // The out parameter must be assigned on success as well; null means no error.
            errorMessage = null;
            return true;
        }
    }
}
