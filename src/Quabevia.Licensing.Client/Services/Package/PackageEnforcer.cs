using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Polly.Contrib.WaitAndRetry;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;

namespace Quabevia.Licensing.Client.Services.Package
{
    /// <summary>
    /// Keeps the package access control list current and answers whether a package is licensed.
    /// The list comes from the remote sources of <see cref="IPackageService"/>; until one arrives,
    /// the local or bundled list with the highest revision is used. Only lists the package service
    /// accepted (signature checked) are used; with none, the enforcer stays uninitialized.
    /// </summary>
    public class PackageEnforcer : IPackageEnforcer
    {
        static readonly TimeSpan k_FirstRetryDelay = TimeSpan.FromMinutes(1);

        readonly ILogger<PackageEnforcer> m_Logger;
        readonly IPackageService m_PackageService;
        readonly PackageServiceConfiguration m_Configuration;
        readonly AsyncTimer m_UpdateTimer;

        volatile HashSet<string> m_LicensedPackages;
        int m_FailedUpdates;

        public PackageEnforcer(ILogger<PackageEnforcer> logger, IPackageService packageService, PackageServiceConfiguration configuration)
        {
            m_Logger = logger;
            m_PackageService = packageService;
            m_Configuration = configuration;
            m_UpdateTimer = new AsyncTimer(UpdatePackageAccessControlList);
        }

        public bool IsInitialized => m_LicensedPackages != null;

        /// <summary>
        /// False when not initialized; the caller reports <see cref="IPackageEnforcer.PackageEnforcerNotInitialized"/>
        /// then. Package ids are compared lower-cased, as the list reader stores them.
        /// </summary>
        public bool IsPackageLicensed(string packageId)
        {
            var licensedPackages = m_LicensedPackages;
            if (licensedPackages == null)
            {
                m_Logger.LogWarning("Package check for \"{PackageId}\" before any package access control list was loaded", packageId);
                return false;
            }

            return !string.IsNullOrEmpty(packageId) && licensedPackages.Contains(packageId.ToLower());
        }

        /// <summary>
        /// Runs the first update now, then each next one after the delay the update returns.
        /// </summary>
        public void StartPeriodicUpdates() => m_UpdateTimer.Start();

        public void StopPeriodicUpdates() => m_UpdateTimer.Stop();

        /// <summary>
        /// Fetches the remote list (with the cache). On success the next update is due after the
        /// configured interval. On failure the local or bundled list is used if none is loaded yet,
        /// and the update is retried with exponential backoff from one minute, up to the configured
        /// retry count; then the configured interval applies again.
        /// </summary>
        public async Task<TimeSpan> UpdatePackageAccessControlList(CancellationToken cancellation)
        {
            PackageAccessControlList remote = null;
            try
            {
                remote = await m_PackageService.FindRemotePackageAccessControlList(cancellation).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "An error occurred while updating the package access control list");
            }

            if (remote != null)
            {
                Apply(remote);
                m_FailedUpdates = 0;
                return m_Configuration.PackageAccessControlListUpdateInterval;
            }

            if (!IsInitialized)
            {
                try
                {
                    var fallback = m_PackageService.GetPaclWithHighestRevision();
                    if (fallback != null)
                    {
                        Apply(fallback);
                    }
                }
                catch (Exception e)
                {
                    m_Logger.LogError("No local or bundled package access control list can be used: {Message}", e.Message);
                }
            }

            var retryCount = m_Configuration.PackageAccessControlListUpdateRetryCount;
            if (m_FailedUpdates < retryCount)
            {
                m_FailedUpdates++;
                var retryDelay = Backoff.ExponentialBackoff(k_FirstRetryDelay, retryCount).ElementAt(m_FailedUpdates - 1);
                m_Logger.LogWarning("Package access control list update failed, retry {Retry} of {RetryCount} in {RetryDelay}", m_FailedUpdates, retryCount, retryDelay);
                return retryDelay;
            }

            m_FailedUpdates = 0;
            return m_Configuration.PackageAccessControlListUpdateInterval;
        }

        void Apply(PackageAccessControlList pacl)
        {
            m_LicensedPackages = pacl.LicensedPackages.Select(p => p.Id.ToLower()).ToHashSet();
            m_Logger.LogInformation("Package access control list revision {Revision} in use, {Count} licensed packages", pacl.Revision, m_LicensedPackages.Count);
        }

        public void Dispose() => m_UpdateTimer.Dispose();
    }
}
