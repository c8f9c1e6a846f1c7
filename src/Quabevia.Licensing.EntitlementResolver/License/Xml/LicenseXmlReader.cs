/*
 * Reads a license from a stream through a generic XmlReader bound to the "License" element and the
 * given validator. Signature checking is on by default and schema validation is off.
 */
using System.IO;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml
{
    public class LicenseXmlReader
    {
        private readonly XmlReader<Schema.License> m_Reader;

        public LicenseXmlReader(LicenseXmlSchemaValidator validator)
        {
            m_Reader = new XmlReader<Schema.License>(validator, "License");
        }

        public Schema.License Read(Stream licenseStream, bool requireSignature = true, bool validateSchema = false)
        {
            return m_Reader.Read(licenseStream, requireSignature, validateSchema);
        }
    }
}
