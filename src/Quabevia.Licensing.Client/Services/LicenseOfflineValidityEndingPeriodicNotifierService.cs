using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Ipc.Notifications;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// A group's offline validity ends at its UpdateDate, when its licence must be updated online.
    /// For each configured number of days (offlineValidityEndingNotificationIntervalDays, e.g.
    /// "7,3,1"), the clients are notified once when that many days or fewer are left. Floating
    /// leases are left out: they are renewed online all the time. The check runs again at the next
    /// such moment (at least once a day) and whenever the resolver changes.
    /// </summary>
    public sealed class LicenseOfflineValidityEndingPeriodicNotifierService : ILicenseOfflineValidityEndingPeriodicNotifierService
    {
        static readonly TimeSpan k_MaximumDelay = TimeSpan.FromDays(1);

        readonly ILogger<LicenseOfflineValidityEndingPeriodicNotifierService> m_Logger;
        readonly LicensingServiceConfiguration m_Configuration;
        readonly IEntitlementResolverProvider m_ResolverProvider;
        readonly INotificationHub m_NotificationHub;
        readonly GetCurrentUtcDateTime m_GetCurrentUtcDateTime;
        /// <summary>
        /// The smallest number of days already notified, per group and end date.
        /// </summary>
        readonly Dictionary<(string, DateTime), double> m_Notified = new();
        AsyncTimer m_Timer;

        public LicenseOfflineValidityEndingPeriodicNotifierService(
            ILogger<LicenseOfflineValidityEndingPeriodicNotifierService> logger,
            LicensingServiceConfiguration configuration,
            IEntitlementResolverProvider resolverProvider,
            INotificationHub notificationHub,
            GetCurrentUtcDateTime getCurrentUtcDateTime)
        {
            m_Logger = logger;
            m_Configuration = configuration;
            m_ResolverProvider = resolverProvider;
            m_NotificationHub = notificationHub;
            m_GetCurrentUtcDateTime = getCurrentUtcDateTime;
        }

        public void Start()
        {
            m_Timer = new AsyncTimer(NotifyAsync);
            m_ResolverProvider.OnResolverChanged += OnResolverChanged;
            m_Timer.Start();
        }

        void OnResolverChanged(IList<EntitlementGroupChangeDetails> changes) => m_Timer?.Restart();

        async Task<TimeSpan> NotifyAsync(CancellationToken cancellationToken)
        {
            var intervalDays = m_Configuration.OfflineValidityEndingNotificationIntervalDays;
            if (intervalDays == null || intervalDays.Count == 0)
                return AsyncTimer.Never;

            var now = m_GetCurrentUtcDateTime();
            var groups = (m_ResolverProvider.Resolver?.GetAllEntitlementGroupsValidInContext() ?? Enumerable.Empty<IEntitlementGroup>())
                .Where(g => g.UpdateDate.HasValue && g.LicenseType != LicenseType.Floating)
                .ToList();

            // A resolver change restarts the check, which may then overlap a running one.
            var due = new List<IEntitlementGroup>();
            lock (m_Notified)
            {
                foreach (var group in groups)
                {
                    var days = GetDueIntervalDays(group.UpdateDate.Value, intervalDays, now);
                    var key = (group.Identifier, group.UpdateDate.Value);
                    if (days == null || m_Notified.TryGetValue(key, out var notifiedDays) && notifiedDays <= days)
                        continue;

                    m_Notified[key] = days.Value;
                    due.Add(group);
                }
            }

            foreach (var group in due)
            {
                m_Logger.LogInformation("Offline validity of entitlement group {EntitlementGroupId} ends at {UpdateDate:O}", group.Identifier, group.UpdateDate.Value);
                await m_NotificationHub.SendNotification(new LicenseOfflineValidityEndingNotification
                {
                    EntitlementGroupId = group.Identifier,
                    ProductName = group.ProductName,
                    OfflineValidityEndDate = group.UpdateDate.Value.ToString("O"),
                });
            }

            return GetNextCheckDelay(groups.Select(g => g.UpdateDate.Value), intervalDays, now);
        }

        /// <summary>
        /// The smallest configured number of days whose notification moment (end minus that many
        /// days) has come, while the end itself is still ahead; null when none has.
        /// </summary>
        internal static double? GetDueIntervalDays(DateTime end, IEnumerable<double> intervalDays, DateTime now)
        {
            if (end <= now)
                return null;
            var due = intervalDays.Where(days => end.AddDays(-days) <= now).ToList();
            return due.Count == 0 ? null : due.Min();
        }

        /// <summary>
        /// Time until the next notification moment of any end date, at most a day; Never when no
        /// end date is given.
        /// </summary>
        internal static TimeSpan GetNextCheckDelay(IEnumerable<DateTime> ends, IList<double> intervalDays, DateTime now)
        {
            var endList = ends.ToList();
            if (endList.Count == 0)
                return AsyncTimer.Never;

            var next = endList.SelectMany(end => intervalDays.Select(days => end.AddDays(-days)))
                .Where(moment => moment > now)
                .Select(moment => moment - now)
                .DefaultIfEmpty(k_MaximumDelay)
                .Min();
            return next < k_MaximumDelay ? next : k_MaximumDelay;
        }

        public void Dispose()
        {
            m_ResolverProvider.OnResolverChanged -= OnResolverChanged;
            m_Timer?.Dispose();
        }
    }
}
