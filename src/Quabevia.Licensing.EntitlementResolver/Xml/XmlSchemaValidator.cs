using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Xml
{
    public abstract class XmlSchemaValidator
    {
        /// <summary>
        /// Schemas are added to each document validated, so every schema must be added before
        /// ValidateSchema is called.
        /// </summary>
        private readonly List<XmlSchema> m_XmlSchemas = new();

        protected abstract string SignedTagName { get; }

        internal X509Certificate2? TrustedCertificate { get; }

        public bool AllowDelegation { get; set; }

        /// <summary>
        /// Initialize the validator
        /// </summary>
        /// <param name="trustedCertificate">The certificate to verify the signature against, if anything goes wrong
        /// during verification, the <see cref="ValidateSignature"/> method will throw an <see cref="InvalidDataException"/></param>
        protected XmlSchemaValidator(X509Certificate2? trustedCertificate)
        {
            TrustedCertificate = trustedCertificate;

            // Signature delegation is disabled by default.
            AllowDelegation = false;
        }

        public bool CanValidateSignature => TrustedCertificate != null;

        /// <summary>
        /// Add an xml schema to be validated against. The node must be present in at least one of the schemas
        /// to be accepted
        /// </summary>
        /// <param name="schema"></param>
        public void AddSchema(XmlSchema schema)
        {
            m_XmlSchemas.Add(schema);
        }

        /// <summary>
        /// Shared by all instances so that schema validation runs one document at a time across the
        /// process.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// Verify that an xml document is valid against all known schemas
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <exception cref="XmlSchemaValidationException">When the document doesn't match any known xmlschema</exception>
        /// <exception cref="InvalidDataException">When the document is valid agains the xmlschema, but fails the custom model validation</exception>
        public void ValidateSchema(XmlDocument xmlDoc)
        {
            foreach(var schema in m_XmlSchemas)
                xmlDoc.Schemas.Add(schema);

            lock (lockObj)
            {
                // The first warning or error stops validation by throwing its exception.
                xmlDoc.Validate((sender, e) => { throw e.Exception; });
            }
                

            if (!TryValidateModel(xmlDoc, out var errorMessage))
            {
                throw new InvalidDataException(errorMessage);
            }
        }

        /// <summary>
        /// Default accepts every model; subclasses add checks beyond the schema.
        /// </summary>
        protected virtual bool TryValidateModel(XmlDocument xmlDoc, out string? errorMessage)
        {
            errorMessage = null;
            return true;
        }

        protected virtual string GetSignatureReferenceId(XmlDocument xmlDoc)
        {
            // Takes the first element with the signed tag name in any namespace that has an Id;
            // none gives a null reference Id.
            return xmlDoc.SelectSingleNode($"//*[local-name()='{SignedTagName}'][@Id]")?.Attributes?["Id"].Value;
        }

        /// <summary>
        /// Verify the signature of an XmlDocument
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <exception cref="ArgumentNullException">If xmlDocument is null</exception>
        /// <exception cref="InvalidDataException">If the signature doesn't match, doesn't exist or is not correctly formed</exception>
        public void ValidateSignature(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
                throw new ArgumentNullException(nameof(xmlDoc));


            // Passes a possibly null certificate, which makes the extension method throw
            // InvalidOperationException.
            xmlDoc.ValidateSignature(TrustedCertificate, AllowDelegation, GetSignatureReferenceId(xmlDoc));
        }
    }
}
