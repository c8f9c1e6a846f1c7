/*
 * Keeps license files current on a repeating schedule. StartLicenseWatch creates a timer whose
 * callback, UpdateLicenses, refreshes the ULF and entitlement files together, rebuilds the
 * entitlement resolver and returns the delay until the next run. GetNextUpdateTime picks that
 * delay: the earliest future date among the configured interval and the update and expiry dates of
 * floating and account entitlement groups. It reads those dates from the resolver as it stands
 * when the delay is computed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Class in charge of initialize a periodic update of genesis licenses
    /// </summary>
    internal class LicensePeriodicUpdateService : ILicensePeriodicUpdateService, IDisposable
    {
        private readonly ILogger<LicensePeriodicUpdateService> m_Logger;

        /// <summary>
        /// Null until StartLicenseWatch runs; Dispose tolerates that.
        /// </summary>
        private AsyncTimer m_WatchLicenseTimer;

        private LicensingClientConfiguration m_Configuration;

        private IEntitlementResolverProvider m_ResolverProvider;

        private IGenesisLicensingService m_GenesisLicensingService;

        public LicensePeriodicUpdateService(
            ILogger<LicensePeriodicUpdateService> logger,
            LicensingClientConfiguration clientConfiguration,
            IEntitlementResolverProvider resolverProvider,
            IGenesisLicensingService genesisLicensingService)
        {
            m_ResolverProvider = resolverProvider;
            m_GenesisLicensingService = genesisLicensingService;
            m_Logger = logger;
            m_Configuration = clientConfiguration;
        }

        public void StartLicenseWatch()
        {
            m_WatchLicenseTimer = new AsyncTimer(UpdateLicenses);
            // The first run is scheduled from the current resolver's dates, as if no non-retryable
            // error had occurred.
            m_WatchLicenseTimer.Start(GetNextUpdateTime(false));
        }

        /// <summary>
        /// Timer callback: the returned TimeSpan goes back to the timer as the next delay.
        /// </summary>
        private async Task<TimeSpan> UpdateLicenses(CancellationToken cancellationToken)
        {
            m_Logger.LogInformation("Licenses periodic update");

            m_Logger.LogInformation("Updating ULF and/or Entitlement license files...");
            // Both updates run concurrently; the results array holds the ULF result first, then
            // the entitlement result.
            var results = await Task.WhenAll(
                UpdateUlfLicenseFile(),
                UpdateEntitlementLicenseFile()
            );

            results.AnySuccess("Could not update any license file");

            // Captured before the resolver update so that a non-retryable failure makes the next
            // run use the plain configured interval.
            var hasAnyNonRetryableError = results.AnyNonRetryable();
            // The resolver is rebuilt whatever the file updates returned, and a failure here is
            // only logged. The next update time is then computed from the rebuilt resolver's
            // groups.
            var updateResolverResult = m_ResolverProvider.UpdateResolver(null, null);
            if (!updateResolverResult.Success)
            {
                m_Logger.LogError("Could not update licensing resolver. Details: {Error}", updateResolverResult.Error);
            }
            else
            {
                m_Logger.LogInformation("Update completed");
            }

            var nextUpdateTime = GetNextUpdateTime(hasAnyNonRetryableError);
            m_Logger.LogInformation("Next licenses periodic update in: {NextUpdateTime}", nextUpdateTime);

            return nextUpdateTime;
        }

        /// <summary>
        /// Example: interval 60 minutes, now 10:00, one floating group with UpdateDate 09:00 and
        /// ValidTo 10:20. 09:00 is in the past and is dropped, 10:20 beats 11:00, so the result is
        /// 20 minutes.
        /// </summary>
        internal TimeSpan GetNextUpdateTime(bool nonRetryable)
        {
            var now = DateTime.UtcNow;
            DateTime defaultConfiguredNextUpdate = now.Add(m_Configuration.LicenseUpdateIntervalMinutes);
            var datesCollection = new List<DateTime?>
            {
                defaultConfiguredNextUpdate
            };

            // After a non-retryable error, entitlement dates are ignored so the service does not
            // retry early.
            if (!nonRetryable)
            {
                FillAvailableDatesFromEntitlementGroups(GetEntitlementGroupsByType(LicenseType.Floating), datesCollection);
                FillAvailableDatesFromEntitlementGroups(GetEntitlementGroupsByType(LicenseType.Account), datesCollection);
            }
            else
            {
                m_Logger.LogInformation("Non-retryable error found, using default config");
            }

            // Dates at or before now, or later than the default, are discarded. The default itself
            // passes only if the configured interval is positive, which FirstOrDefault needs to
            // find a value.
            var nextUpdateTime =
                datesCollection
                    .Where(x => x.HasValue)
                    .Where(x => x.Value > now)
                    .Where(x => x.Value <= defaultConfiguredNextUpdate)
                    .OrderBy(x => x.Value)
                    .FirstOrDefault();

            return (nextUpdateTime!.Value - now);
        }


        public void Dispose()
        {
            m_WatchLicenseTimer?.Dispose();
        }

        private async Task<Result> UpdateEntitlementLicenseFile()
        {
            using var span = LicensingClientAnalytics.BackgroundProcessSpan(nameof(LicensePeriodicUpdateService), nameof(UpdateEntitlementLicenseFile));
            var result = await m_GenesisLicensingService.UpdateEntitlementLicenseFile(false);
            span.SetExecutionResult(result);
            return result;
        }

        private async Task<Result> UpdateUlfLicenseFile()
        {
            // Without a ULF file on disk, the method returns a failure at once and opens no
            // analytics span.
            if (!File.Exists(QuabeviaPaths.UlfLicensePath))
            {
                return Result.Fail("No ULF license found.");
            }

            using var span = LicensingClientAnalytics.BackgroundProcessSpan(nameof(LicensePeriodicUpdateService), nameof(UpdateUlfLicenseFile));
            var result = await m_GenesisLicensingService.UpdateUlfLicense(false);
            span.SetExecutionResult(result);
            return result;
        }

        /// <summary>
        /// Returns an empty list when there is no resolver or it yields no groups, so callers never
        /// see null.
        /// </summary>
        private List<IEntitlementGroup> GetEntitlementGroupsByType(LicenseType licenseType)
        {
            return m_ResolverProvider?.Resolver?.GetAllEntitlementGroupsValidInContextByType(licenseType)?.ToList() ??
                   new List<IEntitlementGroup>();
        }

        /// <summary>
        /// Adds two entries per group, UpdateDate and ValidTo; either may be null and is filtered
        /// out later.
        /// </summary>
        private static void FillAvailableDatesFromEntitlementGroups(IReadOnlyCollection<IEntitlementGroup> entitlementGroups, List<DateTime?> dates)
        {
            if (entitlementGroups.Any())
            {
                dates.AddRange(entitlementGroups.SelectMany(x => new[]
                {
                    x.UpdateDate,
                    x.ValidTo
                }));
            }
        }
    }
}
