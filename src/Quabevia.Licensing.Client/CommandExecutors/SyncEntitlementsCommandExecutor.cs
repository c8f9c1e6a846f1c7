/*
 * Replicates entitlements for the product type given in the options. If the replication service
 * fails to initialize, the error is logged and printed and ReplicationServiceInitializationFailed
 * is returned. Otherwise the replication result sets both the span's success flag and the exit
 * code.
 */
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Services.Replication;

namespace Quabevia.Licensing.Client.CommandExecutors;

internal class SyncEntitlementsCommandExecutor : IExecutor
{
    private readonly TextWriter m_Output;
    private readonly ILogger<SyncEntitlementsCommandExecutor> m_Logger;
    private readonly IReplicationService m_Replicator;
    private readonly string m_ProductType;

    public SyncEntitlementsCommandExecutor(Options opts, TextWriter output, ILogger<SyncEntitlementsCommandExecutor> logger, IReplicationService replicationService)
    {
        m_Output = output;
        m_Logger = logger;
        m_Replicator = replicationService;
        m_ProductType = opts.ProductType;
    }

    public async Task<ExitCode> RunAsync()
    {
        using var analyticEvent = LicensingClientAnalytics.ClientCliCommandSpan("SyncEntitlements");

        if (!m_Replicator.TryInitialize(out var error))
        {
            m_Logger.LogError(error);
            await m_Output.WriteLineAsync(error);
            return ExitCode.ReplicationServiceInitializationFailed;
        }

        var success = await m_Replicator.Replicate(ConvertToProductType(m_ProductType));

        analyticEvent.SetIsSuccess(success);

        return success
                ? ExitCode.Success
                : ExitCode.SyncEntitlementsFailed;
    }

    /// <summary>
    /// An empty or unparseable value falls back to default(ProductType), the enum's zero value,
    /// rather than failing. This Enum.TryParse overload is case-sensitive and also accepts numeric
    /// strings, so "5" parses even if no member has that value.
    /// </summary>
    private Server.Shared.ProductType ConvertToProductType(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return default;
        }

        if (!Enum.TryParse(value, out Server.Shared.ProductType productType))
        {
            return default;
        }
        return productType;
    }
}
