using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client.Services.Package
{
    /// <summary>
    /// An enforcer that does nothing: it never initializes, never updates and licenses no package.
    /// </summary>
    public class NoopPackageEnforcer : IPackageEnforcer
    {
        public bool IsInitialized => false;

        public bool IsPackageLicensed(string packageId) => false;

        public void StartPeriodicUpdates()
        {
        }

        public void StopPeriodicUpdates()
        {
        }

        /// <summary>
        /// Nothing is fetched, so no next update is due.
        /// </summary>
        public Task<TimeSpan> UpdatePackageAccessControlList(CancellationToken cancellation) =>
            Task.FromResult(Timeout.InfiniteTimeSpan);

        public void Dispose()
        {
        }
    }
}
