/*
 * Collects entitlement audit records in memory and sends them to a remote endpoint as JSON
 * batches. The outer service reads a user and machine pair from the context for each audit call
 * and hands the record to the nested publisher. It posts at once when the returned count reaches
 * the configured maximum, and a timer also posts whatever is pending every configured period. The
 * publisher owns the pending list and its current user and machine pair, both guarded by one lock;
 * each post takes a snapshot under the lock and sends it outside. Disposing the service stops the
 * timer, then disposes the publisher, which posts a final batch and disposes its HTTP client.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared.Contracts;

namespace Quabevia.Licensing.Client.Audit;

public class BatchedRemoteAuditService : IAuditService, IDisposable
{
    /// <summary>
    /// Holds the pending audit list and the identity it belongs to. Every read or write of either
    /// happens under m_Lock, while the HTTP send in PostQueue runs outside the lock so enqueuing is
    /// not held up by network time.
    /// </summary>
    public class BatchAuditPublisher : IDisposable, IAsyncDisposable
    {
        private readonly object m_Lock = new();

        private readonly ILogger<BatchAuditPublisher> m_Logger;
        private readonly HttpClient m_HttpClient;
        private readonly List<EntitlementAudit> m_Batch = new();

        private readonly Uri m_RemoteUri;

        /// <summary>
        /// Identity the pending list belongs to. It starts as a pair of nulls, so the first enqueue
        /// with identifiers from GetIdentificationData always differs from it and triggers a
        /// PostQueue that finds an empty list and returns.
        /// </summary>
        private (string UserId, string MachineId) m_CurrentClientContext;

        /// <summary>
        /// Set once disposal begins; from then on EnqueueEntitlement drops new items and returns 0.
        /// </summary>
        private bool m_Disposing;

        public BatchAuditPublisher(ILogger<BatchAuditPublisher> logger, HttpClient httpClient, IBatchedRemoteAuditServiceConfiguration configuration)
        {
            m_Logger = logger;
            m_HttpClient = httpClient;
            m_RemoteUri = configuration.RemoteUri;
        }

        /// <summary>
        /// Returns the list size after the add, which the caller compares with the maximum batch
        /// size; 0 means the item was dropped because disposal had started.
        /// </summary>
        public int EnqueueEntitlement((string userId, string machineIdentifier) userIdentificationData, Guid contextId, IPipeContext pipeContext, string requestedEntitlement, bool hasBeenGranted, string? entitlementGroupId)
        {
            if (m_Disposing)
            {
                return 0;
            }

            lock (m_Lock)
            {
                // A batch carries only one user and machine context, so a change of identity sends
                // the pending items under the previous context first. Both happen under the lock,
                // so a concurrent call cannot change the context in between.
                if (!m_CurrentClientContext.Equals(userIdentificationData))
                {
                    // The post is not awaited. PostQueue takes the same lock again on this thread,
                    // which a C# lock allows, and it snapshots and clears the list before its
                    // first await, so the old items have left the list before the new identity is
                    // set.
                    _ = PostQueue();
                    m_CurrentClientContext = userIdentificationData;
                }

                m_Batch.Add(new EntitlementAudit()
                {
                    AuditTimestampUtc = DateTime.UtcNow,
                    ContextId = contextId.ToString(),
                    SessionId = pipeContext.SessionId.ToString(),
                    ProtocolVersion = pipeContext.ProtocolVersion,
                    UserAgent = pipeContext.UserAgent,
                    Entitlement = requestedEntitlement,
                    HasBeenGranted = hasBeenGranted,
                    EntitlementGroupId = entitlementGroupId
                });

                return m_Batch.Count;
            }
        }

        /// <summary>
        /// Snapshots and clears the list under the lock, tags it with the current identity, then
        /// posts it as UTF-8 JSON; an empty list sends nothing. The response is not inspected, and
        /// any exception is logged and the snapshot dropped rather than requeued, so those items
        /// are lost.
        /// </summary>
        public async Task PostQueue()
        {
            var entitlementAuditBatch = new EntitlementAuditBatch();
            lock (m_Lock)
            {
                if (m_Batch.Count == 0)
                {
                    return;
                }

                // The identity is read in the same locked step as the list, so a batch and its
                // user and machine pair always match even if a concurrent enqueue switches
                // identity right after.
                entitlementAuditBatch.ContextInfo = new ClientContext("USER_IDENTIFIER", m_CurrentClientContext.UserId, "MACHINE_IDENTIFIER", m_CurrentClientContext.MachineId);
                entitlementAuditBatch.Audits = m_Batch.ToArray();
                m_Batch.Clear();
            }

            try
            {
                using var content = new StringContent(JsonConvert.SerializeObject(entitlementAuditBatch), System.Text.Encoding.UTF8, "application/json");
                _ = await m_HttpClient.PostAsync(m_RemoteUri, content);
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "Exception caught while trying to publish entitlement batch to server, discarding this batch");
            }
        }

        /// <summary>
        /// Marks disposal, flushes the remaining items, then disposes the HTTP client; the flush
        /// has to come first because it sends through that client. Called with false only from the
        /// finalizer, where it does nothing.
        /// </summary>
        protected virtual async Task DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                m_Disposing = true;
                await PostQueue();
                m_HttpClient.Dispose();
            }
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsync(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Blocks the calling thread until the async disposal, including the final post, completes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DisposeAsync(disposing)
                .ConfigureAwait(false)
                .GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~BatchAuditPublisher()
        {
            Dispose(disposing: false);
        }
    }

    private readonly IBatchedRemoteAuditServiceConfiguration m_Configuration;
    private readonly ClientContextConfiguration m_ContextConfiguration;
    private readonly BatchAuditPublisher m_BatchAuditPublisher;
    private readonly Timer m_Timer;

    public BatchedRemoteAuditService(IBatchedRemoteAuditServiceConfiguration configuration, ClientContextConfiguration contextConfiguration, BatchAuditPublisher publisher)
    {
        m_Configuration = configuration;
        m_ContextConfiguration = contextConfiguration;
        m_BatchAuditPublisher = publisher;
        // First fires one period after construction and then every period; with the default
        // configuration that is every 10 seconds.
        m_Timer = new Timer(OnTick, null, configuration.PeriodicPostPeriod, configuration.PeriodicPostPeriod);
    }

    public void AuditEntitlementRequest(IContextProvider context, IPipeContext pipeContext, string requestedEntitlement, bool isLicensedPackage, bool hasBeenGranted, string? entitlementGroupId)
    {
        var identificationData = GetIdentificationData(context);
        // The check is an equality: with MaxBatchSize 100, the 100th item triggers an immediate,
        // unawaited post, which empties the list so the count starts again from 1.
        if (m_BatchAuditPublisher.EnqueueEntitlement(identificationData, context.ContextId, pipeContext, requestedEntitlement, hasBeenGranted, entitlementGroupId) == m_Configuration.MaxBatchSize)
        {
            // queue is filled, post the queue right away
            _ = m_BatchAuditPublisher.PostQueue();
        }
    }

    /// <summary>
    /// Both identifiers must be present and non-empty. Otherwise a KeyNotFoundException naming the
    /// configured key propagates out of AuditEntitlementRequest and nothing is enqueued.
    /// </summary>
    private (string userId, string machineIdentifier) GetIdentificationData(IContextProvider context)
    {
        if (!context.TryGetValue(m_ContextConfiguration.UserIdentifierKey, out var userId) || string.IsNullOrEmpty(userId))
        {
            throw new KeyNotFoundException($"Key '{m_ContextConfiguration.UserIdentifierKey}' not found in context");
        }
        if (!context.TryGetValue(m_ContextConfiguration.MachineIdentifierKey, out var machineIdentifier) || string.IsNullOrEmpty(machineIdentifier))
        {
            throw new KeyNotFoundException($"Key '{m_ContextConfiguration.MachineIdentifierKey}' not found in context");
        }
        return (userId, machineIdentifier);
    }

    internal void OnTick(object? state)
    {
        // Runs on a thread-pool thread. The returned task is not awaited; PostQueue logs its own
        // send errors.
        m_BatchAuditPublisher.PostQueue();
    }

    /// <summary>
    /// The timer is disposed first so no further ticks are scheduled while the publisher makes its
    /// final flush.
    /// </summary>
    public void Dispose()
    {
        m_Timer.Dispose();
        m_BatchAuditPublisher.Dispose();
    }
}

public delegate (string userId, string organizationId) UserIdentificationDataProvider(IContextProvider contextProvider);
