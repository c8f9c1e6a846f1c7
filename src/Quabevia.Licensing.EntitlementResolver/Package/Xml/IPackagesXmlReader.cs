/*
 * Reads a package access control list from a stream. By default a signature is required and schema
 * validation is off.
 */
using System.IO;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml {
    public interface IPackagesXmlReader {
        Schema.PackageAccessControlList Read(Stream stream, bool requireSignature = true, bool validateSchema = false);
    }
}
