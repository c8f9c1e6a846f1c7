/*
 * Decides whether a package id is licensed and updates its access control list either on demand or
 * through periodic updates that can be started and stopped. IsInitialized tells whether it is
 * ready.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client.Services.Package
{
    public interface IPackageEnforcer : IDisposable
    {
        public const string PackageEntitlementsNotRequired = "PackageEntitlementsNotRequired";

        public const string PackageEnforcerNotInitialized = "PackageEnforcerNotInitialized";

        bool IsInitialized { get; }
        bool IsPackageLicensed(string packageId);
        void StartPeriodicUpdates();
        void StopPeriodicUpdates();
        Task<TimeSpan> UpdatePackageAccessControlList(CancellationToken cancellation);
    }
}
