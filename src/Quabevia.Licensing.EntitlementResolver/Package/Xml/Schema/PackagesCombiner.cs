/*
 * Appends every licensed package from a second list onto the first, in place; a null second list
 * leaves the first unchanged.
 */
namespace Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema
{
    public static class PackagesCombiner
    {
        public static void Add(this PackageAccessControlList source, PackageAccessControlList toAdd)
        {
            if (toAdd == null) return;

            foreach (var package in toAdd.LicensedPackages)
            {
                source.LicensedPackages.Add(package);
            }
        }
    }
}
