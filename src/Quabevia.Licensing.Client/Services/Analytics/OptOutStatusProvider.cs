/*
 * Looks up the current user's analytics opt-out flag through IGenesisClient in two calls:
 * GetUserInfo first, then GetIrsOptOutStatus keyed by that user's ForeignKey. Any failed call or
 * thrown exception becomes a failed Result with value false, so callers always get a Result rather
 * than an exception.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services.Analytics
{
    public class OptOutStatusProvider : IOptOutStatusProvider
    {
        private readonly ILogger<OptOutStatusProvider> m_Logger;
        private readonly IGenesisClient m_GenesisClient;

        public OptOutStatusProvider(
            ILogger<OptOutStatusProvider> logger,
            IGenesisClient genesisClient
        )
        {
            m_Logger = logger;
            m_GenesisClient = genesisClient;
        }

        /// <summary>
        /// Queries the OptOutStatus from IRS
        /// </summary>
        public async Task<Result<bool>> GetOptOutStatus()
        {
            m_Logger.LogInformation("Getting OptOut status...");
            try
            {
                var userInfoResult = await m_GenesisClient.GetUserInfo();
                // Stops before the second request, because its ForeignKey argument comes from this
                // result.
                if (!userInfoResult.Success)
                {
                    // Each error text names the step that failed, [GetUserInfo] or
                    // [GetIRSOptOutStatus], so a logged error shows which of the two calls broke.
                    return Result.Fail(
                        $"An error occured while getting IRSOptOutStatus. [GetUserInfo] Error: {userInfoResult.Error}",
                        false
                    );
                }

                var result = await m_GenesisClient.GetIrsOptOutStatus(userInfoResult.Value.ForeignKey);

                if (!result.Success)
                {
                    return Result.Fail(
                        $"An error occured while getting IRSOptOutStatus. [GetIRSOptOutStatus] Error: {result.Error}",
                        false
                    );
                }

                m_Logger.LogDebug(
                    "Received value of IRSOptOutStatus is '{IrsOptOutStatus}'",
                    result.Value.OptOutStatus
                );

                return Result.Ok(result.Value.OptOutStatus);
            }
            catch (Exception e)
            {
                // Only exceptions are logged here. Failed results are returned without logging,
                // and OptOutConfigPeriodicUpdateService logs those as warnings.
                m_Logger.LogWarning(
                    "An unhandled exception occured while getting IRSOptOutStatus. Exception: {Message}",
                    e.Message
                );
                return Result.Fail($"Exception: {e.Message}", false);
            }
        }
    }
}
