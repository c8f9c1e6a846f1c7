using System;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class LicenseOfflineValidityEndingPeriodicNotifierService : ILicenseOfflineValidityEndingPeriodicNotifierService
    {
        public LicenseOfflineValidityEndingPeriodicNotifierService() => throw new NotImplementedException();

        public void Start() => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
    }
}
