/*
 * Reads an activation license file from a stream through a generic XmlReader bound to the "root"
 * element, with PreserveWhitespace enabled. Signature checking is on by default and schema
 * validation is off.
 */
using System.IO;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml
{
    public class UlfXmlReader
    {
        private readonly XmlReader<UlfLicenseXml> m_Reader;

        public UlfXmlReader(UlfLicenseXmlSchemaValidator validator)
        {
            m_Reader = new XmlReader<UlfLicenseXml>(validator, "root") { PreserveWhitespace = true };
        }

        public UlfLicenseXml Read(Stream ulfStream, bool requireSignature = true, bool validateSchema = false)
        {
            return m_Reader.Read(ulfStream, requireSignature, validateSchema);
        }
    }
}
