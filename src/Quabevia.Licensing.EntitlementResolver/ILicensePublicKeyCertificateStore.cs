/*
 * Supplies two public X509 certificates for license checks. It is IDisposable, so its owner must
 * dispose it after use.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Quabevia.Licensing.EntitlementResolver { 
    public interface ILicensePublicKeyCertificateStore : IDisposable {
        X509Certificate2 UlfLicensePublicCertificate { get; }
        X509Certificate2 QuabeviaPublicCertificate { get; }
    }
}
