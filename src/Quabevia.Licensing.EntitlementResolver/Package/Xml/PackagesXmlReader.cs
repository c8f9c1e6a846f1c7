/*
 * Reads a package access control list from a stream through the shared generic XML reader, which
 * is bound to the PackageAccessControlList element and the package schema validator. It then
 * lowercases the id of every licensed package on the list it returns.
 */
using System.IO;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml
{
    public class PackagesXmlReader : IPackagesXmlReader
    {
        private readonly XmlReader<PackageAccessControlList> m_Reader;

        public PackagesXmlReader(PackagesXmlSchemaValidator validator)
        {
            m_Reader = new XmlReader<PackageAccessControlList>(validator, "PackageAccessControlList");
        }
        /// <summary>
        /// Signature checking is on and schema validation is off unless the caller says otherwise.
        /// </summary>
        public PackageAccessControlList Read(Stream stream, bool requireSignature = true, bool validateSchema = false)
        {
            // force lowercase names
            return m_Reader.Read(stream, requireSignature, validateSchema).LicensedPackagesIdToLower();
        }
    }
}
