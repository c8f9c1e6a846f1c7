using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Reads an entitlement licence and verifies its signature against the store's certificate
    /// (no signing delegation). A file that cannot be read or verified throws.
    /// </summary>
    public class LicenseLoader : ILicenseLoader
    {
        private readonly ILicensePublicKeyCertificateStore m_CertificateStore;

        public LicenseLoader(ILicensePublicKeyCertificateStore certificateStore)
        {
            m_CertificateStore = certificateStore;
        }

        public EntitlementResolver.License.QuabeviaLicense GetEntitlementLicense(string licenseFilePath) =>
            EntitlementResolver.License.QuabeviaLicense.GetEntitlementLicense(licenseFilePath, m_CertificateStore.QuabeviaPublicCertificate);
    }
}
