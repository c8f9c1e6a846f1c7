/*
 * Converts between the schema's LeaseType and the shared LicenseType in both directions, matching
 * only the Floating and Borrow members to each other.
 */
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.EntitlementResolver.License.Extensions
{
    public static class LeaseTypeExtensions
    {
        public static LicenseType? ToLicenseType(this LeaseType leaseType)
        {
            switch (leaseType)
            {
                case LeaseType.Floating:
                    return LicenseType.Floating;
                case LeaseType.Borrow:
                    return LicenseType.Borrow;
                // Any other lease value has no license counterpart, so callers get null instead of
                // an exception and must handle the missing mapping.
                default:
                    return null;
            }
        }
        public static LeaseType? ToLeaseType(this LicenseType licenseType)
        {
            switch (licenseType)
            {
                case LicenseType.Floating:
                    return LeaseType.Floating;
                case LicenseType.Borrow:
                    return LeaseType.Borrow;
                // Any other license type likewise maps to null.
                default:
                    return null;
            }
        }
    }
}
