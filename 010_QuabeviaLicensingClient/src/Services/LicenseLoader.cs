using System;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class LicenseLoader : ILicenseLoader
    {
        public LicenseLoader() => throw new NotImplementedException();

        public EntitlementResolver.License.QuabeviaLicense GetEntitlementLicense(string licenseFilePath) => throw new NotImplementedException();
    }
}
