using System;
using System.Security.Cryptography.X509Certificates;
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Hands out the vendor's public certificates that licences and ULFs are verified against.
    /// Those certificates are not part of this source tree, so the store holds none: both
    /// properties are null, and every reader refuses a signed file when it has no certificate.
    /// </summary>
    public class LicensePublicKeyCertificateStore : ILicensePublicKeyCertificateStore
    {
        public X509Certificate2 UlfLicensePublicCertificate => null;
        public X509Certificate2 QuabeviaPublicCertificate => null;

        /// <summary>
        /// The store owns no certificate, so there is nothing to dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
