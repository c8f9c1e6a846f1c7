/*
 * Extension helpers for a parsed package access control list: they parse its version string, test
 * its expiry against the current UTC time, and lowercase every licensed package id in place.
 */
using System;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Package
{
    public static class PackageAccessControlListExtensions
    {
        public static Version GetVersion(this PackageAccessControlList pacl)
        {
            if (pacl == null)
            {
                throw new ArgumentNullException("pacl");
            }

            // Version.Parse throws on a null or malformed string, such as one with a single
            // component.
            return Version.Parse(pacl.Version);
        }

        public static bool IsExpired(this PackageAccessControlList pacl)
        {
            if (pacl == null)
            {
                throw new ArgumentNullException("pacl");
            }

            // A list without ExpirationSpecified set is never reported as expired, whatever
            // Expiration holds.
            return pacl.ExpirationSpecified && pacl.Expiration < DateTime.UtcNow;
        }

        public static PackageAccessControlList LicensedPackagesIdToLower(this PackageAccessControlList pacl)
        {
            if (pacl == null)
            {
                throw new ArgumentNullException("pacl");
            }

            // The packages are changed in place and the same instance is returned, so the call can
            // be chained straight after deserializing.
            foreach (var package in pacl.LicensedPackages)
            {
                package.Id = package.Id.ToLower();
            }

            return pacl;
        }
    }
}
