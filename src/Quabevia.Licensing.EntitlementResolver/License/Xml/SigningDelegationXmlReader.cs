using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Quabevia.Licensing.Platform;

using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml
{
    public class SigningDelegationXmlReader
    {
        private readonly SigningDelegationXmlSchemaValidator m_Validator;

        public SigningDelegationXmlReader(SigningDelegationXmlSchemaValidator validator)
        {
            m_Validator = validator;
        }

        public Schema.SigningDelegation ReadSigningDelegation(Stream delegationStream, bool requireSignature = true)
        {
            if (!requireSignature)
            {
                // Unsigned path: there is no schema validation and no signature check. With
                // XmlResolver set to null, no external resources are fetched while loading.
                var doc = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
                doc.Load(delegationStream);

                // Single throws InvalidOperationException unless exactly one SigningDelegation
                // element is found.
                return doc.ParseTag<Schema.SigningDelegation>(nameof(Schema.SigningDelegation)).Single();
            }

            var data = ReadSigningDelegationData(delegationStream, requireSignature);

            // The signed path reports failures through Error, and they become an
            // InvalidDataException here.
            if (data.Error != null)
            {
                throw new InvalidDataException(data.Error);
            }

            return data.Delegation;
        }

        public Schema.ServerRegistrationRequest ReadRegistrationRequest(Stream registrationRequestStream)
        {
            var doc = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
            doc.Load(registrationRequestStream);

            return doc.ParseTag<Schema.ServerRegistrationRequest>(nameof(Schema.ServerRegistrationRequest))
                .Single();
        }
        
        /// <summary>
        /// Reads signing delegation data from an XML stream.
        /// </summary>
        /// <param name="delegationStream">XML stream with delegation data</param>
        /// <param name="requireSignature">(default: <see langword="true" />) The DRM signature is validated if this flag is <see langword="set" /></param>
        /// <returns>Validated delegation data</returns>
        public SigningDelegationData ReadSigningDelegationData(Stream delegationStream, bool requireSignature = true)
        {
            /** If the flag is set we require a signing certificate to verify the DRM signature */
            if (requireSignature && !m_Validator.CanValidateSignature)
            {
                // This throws before the stream is read, so a validator without a certificate
                // never consumes input.
                throw new InvalidOperationException("Incomplete configuration for the validator. Missing signing certificate");
            }

            var xmlDoc = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
            xmlDoc.Load(delegationStream);

            /** We fail on problems in validating the XML content */
            m_Validator.ValidateSchema(xmlDoc);

            // The outcome reaches callers through the returned data. ReadSigningDelegation turns
            // its Error into an exception.
            xmlDoc.TryGetValidDelegation(m_Validator.TrustedCertificate, out var delegation);
            return delegation;
        }
    }
}
