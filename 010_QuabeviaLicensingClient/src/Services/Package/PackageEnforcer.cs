using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client.Services.Package
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class PackageEnforcer : IPackageEnforcer
    {
        public PackageEnforcer() => throw new NotImplementedException();

        public bool IsInitialized => throw new NotImplementedException();
        public bool IsPackageLicensed(string packageId) => throw new NotImplementedException();
        public void StartPeriodicUpdates() => throw new NotImplementedException();
        public void StopPeriodicUpdates() => throw new NotImplementedException();
        public Task<TimeSpan> UpdatePackageAccessControlList(CancellationToken cancellation) => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
    }
}
