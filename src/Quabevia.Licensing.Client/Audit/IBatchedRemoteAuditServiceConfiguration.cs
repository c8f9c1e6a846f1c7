/*
 * Settings for posting audit records in batches to a remote URI, with a size cap, a period and a
 * validity flag.
 */
using System;
using Quabevia.ProxyHelper;

namespace Quabevia.Licensing.Client.Audit
{
    public interface IBatchedRemoteAuditServiceConfiguration
    {
        bool IsValid { get; }
        Uri RemoteUri { get; }
        int MaxBatchSize { get; }
        TimeSpan PeriodicPostPeriod { get; }
    }
}
