/*
 * Reads the remote audit settings from the services configuration. The endpoint is a configured
 * base URL with a fixed path appended, and the batch size and post period fall back to 100 and 10
 * seconds when unset.
 */
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client.Audit;

/// <summary>
/// Configuration to use when setting up an instance of <see cref="BatchedRemoteAuditService"/>.
/// </summary>
public class BatchedRemoteAuditServiceConfiguration : IBatchedRemoteAuditServiceConfiguration
{
    public BatchedRemoteAuditServiceConfiguration(IServicesConfiguration configuration)
    {
        Uri? remote = null;
        // IsValid is true only when the base URL exists, passes the service URL check, and the
        // combined URI parses. A base ending in /api/ has its trailing slash trimmed, giving
        // …/api/v1/audit/entitlements. When any step fails, RemoteUri stays null.
        IsValid = configuration.TryGetConfiguration<string>("RemoteAuditPublisherEntitlementBaseUrl", out var url) &&
                  CommonUtils.TryGetValidServiceUrl(url, out remote) &&
                  Uri.TryCreate($"{remote.AbsoluteUri.TrimEnd('/')}/v1/audit/entitlements", UriKind.Absolute, out remote);

        if (IsValid)
        {
            RemoteUri = remote;
        }

        MaxBatchSize = configuration.GetConfigurationOrDefault("RemoteAuditPublisherMaxBatchSize", 100);
        PeriodicPostPeriod = configuration.GetConfigurationOrDefault("RemoteAuditPublisherAutomaticPostPeriod", TimeSpan.FromSeconds(10));
    }

    /// <inheritdoc/>
    public bool IsValid { get; }

    /// <inheritdoc/>
    public Uri RemoteUri { get; }

    /// <inheritdoc/>
    public int MaxBatchSize { get; }

    /// <inheritdoc/>
    public TimeSpan PeriodicPostPeriod { get; }
}
