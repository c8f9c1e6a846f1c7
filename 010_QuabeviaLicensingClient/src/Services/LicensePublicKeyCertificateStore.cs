using System;
using System.Security.Cryptography.X509Certificates;
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class LicensePublicKeyCertificateStore : ILicensePublicKeyCertificateStore
    {
        public LicensePublicKeyCertificateStore() => throw new NotImplementedException();

        public X509Certificate2 UlfLicensePublicCertificate => throw new NotImplementedException();
        public X509Certificate2 QuabeviaPublicCertificate => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
    }
}
