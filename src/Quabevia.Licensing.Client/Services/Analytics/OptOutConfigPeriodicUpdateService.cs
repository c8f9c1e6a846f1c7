/*
 * Periodically fetches the user's analytics opt-out status and writes it into a config file. Start
 * creates an AsyncTimer around SyncOptOutConfig and starts it with a zero initial delay;
 * construction alone schedules nothing. Each run asks IOptOutStatusProvider for the status and
 * stores it through IConfigFileUpdater only when the fetch succeeded. Failures at either step are
 * logged as warnings, and the run still hands the 60-minute period back to the timer. Dispose
 * stops the timer if one was created.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services.Analytics
{
    public sealed class OptOutConfigPeriodicUpdateService : IOptOutConfigPeriodicUpdateService, IDisposable
    {
        private readonly ILogger<OptOutConfigPeriodicUpdateService> m_Logger;
        private readonly IOptOutStatusProvider m_OptOutStatusProvider;
        /// <summary>
        /// Passed to the timer's Start as the initial delay, so with zero the first sync is not
        /// held back.
        /// </summary>
        private TimeSpan m_DueTime = TimeSpan.Zero;
        /// <summary>
        /// Returned from every sync run, whatever its outcome.
        /// </summary>
        private TimeSpan m_UpdatePeriod = TimeSpan.FromMinutes(value: 60);
        private AsyncTimer m_OptOutSyncTimer;
        private IConfigFileUpdater m_ConfigFileUpdater;

        public OptOutConfigPeriodicUpdateService(
            ILogger<OptOutConfigPeriodicUpdateService> logger,
            IOptOutStatusProvider optOutStatusProvider,
            IConfigFileUpdater configFileUpdater
        )
        {
            m_Logger = logger;
            m_OptOutStatusProvider = optOutStatusProvider;
            m_ConfigFileUpdater = configFileUpdater;
        }

        public void Start()
        {
            m_OptOutSyncTimer = new AsyncTimer(SyncOptOutConfig);
            m_OptOutSyncTimer.Start(m_DueTime);
        }

        /// <summary>
        /// Returns m_UpdatePeriod on every path, success or failure alike. The cancellationToken is
        /// accepted but not consulted.
        /// </summary>
        internal async Task<TimeSpan> SyncOptOutConfig(CancellationToken cancellationToken)
        {
            m_Logger.LogInformation("Syncing OptOut status...");

            var optOutStatusResult = await m_OptOutStatusProvider.GetOptOutStatus();

            if (optOutStatusResult.Success)
            {
                var configUpdateResult = UpdateConfig(optOutStatusResult.Value);
                if (configUpdateResult.Success)
                {
                    m_Logger.LogInformation("Successfully set OptOut config value to {OptOutValue}", optOutStatusResult.Value);
                }
                else
                {
                    m_Logger.LogWarning("Failed to set OptOut status. {Error}", configUpdateResult.Error);
                }
            }
            else
            {
                m_Logger.LogWarning("Failed to get OptOut status. {Error}", optOutStatusResult.Error);
            }

            return m_UpdatePeriod;
        }

        /// <summary>
        /// Writes the status under the key optOutAnalyticsCache and then saves. A false from
        /// TrySave becomes a failed Result carrying its error, and any exception becomes a failed
        /// Result, so this step never throws into the timer callback.
        /// </summary>
        private Result UpdateConfig(bool optOutStatus)
        {
            try
            {
                var saveResult = m_ConfigFileUpdater
                    .AddOrUpdate("optOutAnalyticsCache", optOutStatus)
                    .TrySave(out var error);

                return saveResult ? Result.Ok() : Result.Fail(error);
            }
            catch (Exception e)
            {
                return Result.Fail(
                    $"An unexpected error has occurred while updating OptOut config. Message: {e.Message}");
            }
        }

        public void Dispose()
        {
            m_OptOutSyncTimer?.Dispose();
        }
    }
}
