/*
 * Reads the license at a file path into a QuabeviaLicense object; unlike most contracts here, the
 * return type has no Result wrapper.
 */
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services
{
    public interface ILicenseLoader
    {
        EntitlementResolver.License.QuabeviaLicense GetEntitlementLicense(string licenseFilePath);
    }
}
