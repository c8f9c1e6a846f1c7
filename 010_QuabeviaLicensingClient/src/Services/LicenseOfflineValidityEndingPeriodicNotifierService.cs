using System;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue (the server's background services): it is constructed,
    // started and disposed by PipeServerExecutor, but does not notify anything yet.
    public class LicenseOfflineValidityEndingPeriodicNotifierService : ILicenseOfflineValidityEndingPeriodicNotifierService
    {
        public LicenseOfflineValidityEndingPeriodicNotifierService()
        {
        }

        public void Start()
        {
        }

        public void Dispose()
        {
        }
    }
}
