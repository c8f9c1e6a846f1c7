using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Quabevia.Licensing.EntitlementResolver.Xml
{
    public class XmlReader<T> where T : class
    {
        private readonly XmlSchemaValidator m_Validator;
        private readonly string m_XmlTagName;


        public XmlReader(XmlSchemaValidator validator, string xmlTagName)
        {
            m_XmlTagName = xmlTagName;
            m_Validator = validator;
            PreserveWhitespace = false;
        }

        /// <summary>
        /// Indicate whether or not an xmldocument should preserve whitespace
        /// </summary>
        public bool PreserveWhitespace { get; set; }

        /// <summary>
        /// Read a license file from stream and deserialize it into an object
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="requireSignature">True to require signature. If true, <see cref="XmlSchemaValidator.CanValidateSignature"/> must also be true</param>
        /// <param name="validateSchema">True to validate the schema. Validation will fail if the document is missing a license node</param>
        /// <returns>The object the stream represents</returns>
        /// <exception cref="InvalidOperationException">Signing certificate is not specified after <see cref="XmlSchemaValidator"/> initialization,
        /// or requireSignature is true but xml document has no Signature node</exception>
        /// <exception cref="InvalidDataException">Thrown when signature is invalid, or xmldocument has no matching license node</exception>
        public T Read(Stream stream, bool requireSignature, bool validateSchema)
        {
            // Fails before reading the stream when a signature is required but no trusted
            // certificate was set up.
            if (requireSignature && m_Validator.CanValidateSignature == false)
                throw new InvalidOperationException("Incomplete configuration for the validator. Missing signing certificate");

            // A null resolver stops external entities and DTDs from being fetched while loading.
            var xmlDocument = new XmlDocument { PreserveWhitespace = PreserveWhitespace, XmlResolver = null };
            xmlDocument.Load(stream);

            if (validateSchema)
                m_Validator.ValidateSchema(xmlDocument);

            // The root must have a direct Signature child; otherwise this throws
            // InvalidOperationException before any cryptographic check.
            if (requireSignature && xmlDocument.HasSignatureElement() == false)
                throw new InvalidOperationException("Missing Signature node");

            if (requireSignature)
                m_Validator.ValidateSignature(xmlDocument);

            // Exactly one element with the tag must exist; none or several throw from Single.
            return xmlDocument.ParseTag<T>(m_XmlTagName).Single();
        }
    }
}
