using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Configuration.PathProviders;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.Replication;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;
using LicenseType = Quabevia.Licensing.EntitlementResolver.License.Xml.Schema.LicenseType;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Keeps the resolver current (at start, and on changes in the licence folders unless the file
    /// watcher is disabled) and, when floating licensing is enabled (a valid licensingServiceBaseUrl),
    /// holds one floating lease for the sessions that shook hands: the first handshake acquires it
    /// (or joins the lease another process on this machine already tracks) and replicates its
    /// licence file; the process first in the lease's cross-process queue renews it at its
    /// expiration time; when the last session leaves and no other process is in the queue, it is
    /// returned to the server and its licence file removed. Every refusal of the server comes back
    /// as a failed result carrying its message (and, for borrows, its code).
    /// </summary>
    public class LicensingOrchestrator : ILicensingOrchestrator
    {
        static readonly TimeSpan k_RenewRetryDelay = TimeSpan.FromMinutes(1);

        readonly ILogger<LicensingOrchestrator> m_Logger;
        readonly LicensingServiceConfiguration m_Configuration;
        readonly IFloatingLicensingService m_FloatingLicensingService;
        readonly IReplicationService m_ReplicationService;
        readonly IEntitlementResolverProvider m_ResolverProvider;
        readonly IFileSystem m_FileSystem;
        readonly IRunningOptions m_RunningOptions;
        readonly InactiveLicenseFileCleaner m_InactiveLicenseFileCleaner;

        readonly SemaphoreSlim m_LeaseLock = new SemaphoreSlim(1);
        readonly HashSet<string> m_LeaseSessions = new HashSet<string>();
        readonly List<DirectoryWatcher> m_Watchers = new List<DirectoryWatcher>();
        bool m_IsFloatingLicensingEnabled;
        int m_ConnectionCount;

        // The floating lease this process takes part in, its queue and its renewal loop.
        CrossProcessFloating m_CrossProcessFloating;
        LicenseLease m_Lease;
        string m_LeaseToken;
        AsyncTimer m_RenewTimer;

        public LicensingOrchestrator(ILogger<LicensingOrchestrator> logger,
            LicensingServiceConfiguration configuration,
            IFloatingLicensingService floatingLicensingService,
            IReplicationService replicationService,
            IEntitlementResolverProvider resolverProvider,
            IFileSystem fileSystem,
            IRunningOptions runningOptions,
            InactiveLicenseFileCleaner inactiveLicenseFileCleaner)
        {
            m_Logger = logger;
            m_Configuration = configuration;
            m_FloatingLicensingService = floatingLicensingService;
            m_ReplicationService = replicationService;
            m_ResolverProvider = resolverProvider;
            m_FileSystem = fileSystem;
            m_RunningOptions = runningOptions;
            m_InactiveLicenseFileCleaner = inactiveLicenseFileCleaner;
        }

        public bool IsFloatingLicensingEnabled => m_IsFloatingLicensingEnabled;

        public bool TryInitialize(out string errorMessage)
        {
            errorMessage = null;
            if (m_Configuration.LicensingServiceBaseUrl != null)
            {
                if (!m_FloatingLicensingService.TryInitialize(out errorMessage) ||
                    !m_ReplicationService.TryInitialize(out errorMessage))
                {
                    return false;
                }

                m_IsFloatingLicensingEnabled = true;
                m_Logger.LogInformation("Floating licensing is enabled: {LicensingServiceBaseUrl}", m_Configuration.LicensingServiceBaseUrl);
            }

            if (!TryUpdateResolver(out errorMessage))
            {
                return false;
            }

            // Lease files left by processes that ended without returning their lease.
            m_InactiveLicenseFileCleaner.RemoveInactiveLicenseFiles();

            if (!m_RunningOptions.DisableFileWatcher)
            {
                WatchLicenseFolders();
            }

            return true;
        }

        /// <summary>
        /// The folders PathProviderUtility reads licences from: each licence path (its ULF) and its
        /// "licenses" subfolder (XML licences), those that exist now.
        /// </summary>
        void WatchLicenseFolders()
        {
            foreach (var directory in QuabeviaPaths.LicensePaths)
            {
                foreach (var (path, filter) in new[]
                         {
                             (Path.Combine(directory, PathProviderUtility.LicensesDirectoryName), "*" + PathProviderUtility.LicenseFileExtension),
                             (directory, "*" + PathProviderUtility.UlfLicenseFileExtension)
                         })
                {
                    if (!m_FileSystem.DirectoryExists(path))
                    {
                        continue;
                    }

                    try
                    {
                        var watcher = new DirectoryWatcher(m_FileSystem, path, filter);
                        watcher.OnDirectoryUpdate += OnLicenseFolderUpdate;
                        m_Watchers.Add(watcher);
                    }
                    catch (Exception e)
                    {
                        m_Logger.LogWarning(e, "Cannot watch license folder {Path}", path);
                    }
                }
            }
        }

        void OnLicenseFolderUpdate(object sender, DirectoryUpdateEventArgs args)
        {
            m_Logger.LogInformation("License files changed, updating the resolver");
            if (!TryUpdateResolver(out var errorMessage))
            {
                m_Logger.LogError("Could not update the resolver after a license file change: {Error}", errorMessage);
            }
        }

        public void OnClientConnected(object sender, IPipeHandler pipeHandler)
        {
            var count = Interlocked.Increment(ref m_ConnectionCount);
            m_Logger.LogInformation("Client connected (session {SessionId}), {Count} connected", pipeHandler.PipeContext.SessionId, count);
        }

        public Result OnClientHandshakeSuccess(IPipeContext pipeContext, ProductType productType)
        {
            if (!IsFloatingLicensingEnabled)
            {
                return Result.Ok();
            }

            var result = EnsureLicense(productType).ConfigureAwait(false).GetAwaiter().GetResult();
            if (result.Success)
            {
                lock (m_LeaseSessions)
                {
                    m_LeaseSessions.Add(pipeContext.SessionId);
                }
            }
            else
            {
                m_Logger.LogWarning("No floating license for session {SessionId}: {Error}", pipeContext.SessionId, result.Error);
            }

            return result;
        }

        public void OnClientDisconnected(object sender, IPipeHandler pipeHandler)
        {
            var count = Interlocked.Decrement(ref m_ConnectionCount);
            m_Logger.LogInformation("Client disconnected (session {SessionId}), {Count} connected", pipeHandler.PipeContext.SessionId, count);
            TryReturnLicense(pipeHandler.PipeContext.SessionId);
        }

        public bool TryUpdateResolver(out string errorMessage)
        {
            var result = m_ResolverProvider.UpdateResolver();
            errorMessage = result.Error;
            return result.Success;
        }

        /// <summary>
        /// False when the session held no lease, when other sessions (or other processes) still use
        /// it, or when the server refuses the return.
        /// </summary>
        public bool TryReturnLicense(string sessionId)
        {
            lock (m_LeaseSessions)
            {
                if (!m_LeaseSessions.Remove(sessionId) || m_LeaseSessions.Count > 0)
                {
                    return false;
                }
            }

            m_LeaseLock.Wait();
            try
            {
                return ReleaseFloatingLease().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            finally
            {
                m_LeaseLock.Release();
            }
        }

        /// <summary>
        /// The token must be the lease of a borrowed licence the resolver holds; the messages for
        /// the other cases are those ReturnBorrowController maps to its codes.
        /// </summary>
        public bool TryReturnBorrowLicense(string leaseToken, out string errorMessage)
        {
            if (!IsFloatingLicensingEnabled)
            {
                errorMessage = "Floating licensing is not enabled";
                return false;
            }

            var group = m_ResolverProvider.GetAllEntitlementGroupsDetails().OfType<QuabeviaLicenseEntitlementGroup>()
                .FirstOrDefault(g => g.LeaseToken == leaseToken);
            if (group == null)
            {
                errorMessage = "Lease token not found.";
                return false;
            }

            if (group.LicenseType != LicenseType.Borrow)
            {
                errorMessage = "Lease token is not for a borrow type.";
                return false;
            }

            var result = m_FloatingLicensingService.ReleaseBorrowLease(leaseToken).ConfigureAwait(false).GetAwaiter().GetResult();
            errorMessage = result.Error;
            return result.Success;
        }

        /// <summary>
        /// Makes sure this process takes part in a floating lease: nothing to do when it already
        /// does; joins the lease of a floating licence another process tracks; otherwise acquires
        /// a new lease and downloads its licence file.
        /// </summary>
        public async Task<Result> EnsureLicense(ProductType productType)
        {
            if (!IsFloatingLicensingEnabled)
            {
                return Result.Fail("Floating licensing is not enabled");
            }

            await m_LeaseLock.WaitAsync();
            try
            {
                if (m_CrossProcessFloating != null)
                {
                    return Result.Ok();
                }

                var trackedLeaseToken = m_ResolverProvider.GetAllEntitlementGroupsDetails().OfType<QuabeviaLicenseEntitlementGroup>()
                    .Where(g => g.LicenseType == LicenseType.Floating && !string.IsNullOrEmpty(g.LeaseToken) && !g.ValidationErrors.Any())
                    .Select(g => g.LeaseToken)
                    .FirstOrDefault(CrossProcessFloating.IsTracked);
                if (trackedLeaseToken != null)
                {
                    m_Logger.LogInformation("Joining floating lease {LeaseToken} used by another process", trackedLeaseToken);
                    JoinLease(trackedLeaseToken, null);
                    return Result.Ok();
                }

                var leaseResult = await m_FloatingLicensingService.AcquireFloatingLease(productType);
                if (!leaseResult.Success)
                {
                    return Result.Fail(leaseResult.Error);
                }

                JoinLease(leaseResult.Value.LeaseToken, leaseResult.Value);
                if (!await m_ReplicationService.Replicate(productType))
                {
                    await ReleaseFloatingLease();
                    return Result.Fail("Could not download floating license.");
                }

                return TryUpdateResolver(out var errorMessage) ? Result.Ok() : Result.Fail(errorMessage);
            }
            finally
            {
                m_LeaseLock.Release();
            }
        }

        /// <summary>
        /// Codes: 400 when floating licensing is not enabled; 404, 403 or 412 when the server does
        /// not support, allow or is not healthy for borrowing (500 when the check fails otherwise);
        /// the server's status when it refuses the lease; 500 when the licence cannot be downloaded.
        /// </summary>
        public async Task<ResultWithCode<LicenseLease>> BorrowLicenseLease(int days, ProductType productType)
        {
            if (!IsFloatingLicensingEnabled)
            {
                return Result.Fail<LicenseLease>(400, "Floating licensing is not enabled");
            }

            var supported = await m_FloatingLicensingService.IsBorrowSupported();
            if (!supported.Success)
            {
                return Result.Fail<LicenseLease>(GetBorrowSupportCode(supported), supported.Error);
            }

            var leaseResult = await m_FloatingLicensingService.AcquireBorrowLease(days, productType);
            if (!leaseResult.Success)
            {
                return leaseResult;
            }

            if (!await m_ReplicationService.Replicate(productType))
            {
                return Result.Fail<LicenseLease>(500, "Could not download borrowed license.");
            }

            if (!TryUpdateResolver(out var errorMessage))
            {
                m_Logger.LogError("Could not update the resolver after borrowing: {Error}", errorMessage);
            }

            return leaseResult;
        }

        /// <summary>
        /// The code for IsBorrowSupported's result: 200 supported; 404 not supported, 403 not
        /// allowed, 412 server not healthy, 500 the check failed.
        /// </summary>
        internal static int GetBorrowSupportCode(Result borrowSupported) => borrowSupported.Success
            ? 200
            : borrowSupported.Error switch
            {
                FloatingLicensingService.BorrowNotSupported => 404,
                FloatingLicensingService.BorrowNotAllowed => 403,
                FloatingLicensingService.ServerNotHealthy => 412,
                _ => 500
            };

        public bool TryUpdateProductName(string productName)
        {
            if (!IsFloatingLicensingEnabled)
            {
                return false;
            }

            var result = m_FloatingLicensingService.TryUpdateProductName(productName).ConfigureAwait(false).GetAwaiter().GetResult();
            if (!result.Success)
            {
                m_Logger.LogError("Could not update the product name: {Error}", result.Error);
            }

            return result.Success;
        }

        /// <summary>
        /// Joins the cross-process queue of the lease; the member that holds the queue's mutex
        /// renews the lease (at once when its expiration is not known here).
        /// </summary>
        void JoinLease(string leaseToken, LicenseLease lease)
        {
            m_LeaseToken = leaseToken;
            m_Lease = lease;
            m_CrossProcessFloating = new CrossProcessFloating(leaseToken, m_Logger);
            m_CrossProcessFloating.StartRenewFloating += StartRenewing;
            m_CrossProcessFloating.Start();
        }

        void StartRenewing(string leaseToken)
        {
            m_Logger.LogInformation("Renewing floating lease {LeaseToken} for this machine", leaseToken);
            var timer = new AsyncTimer(cancellation => RenewLease(leaseToken));
            m_RenewTimer = timer;
            timer.Start(m_Lease?.LeaseToken == leaseToken ? DelayUntil(m_Lease.ExpirationTime) : null);
        }

        async Task<TimeSpan> RenewLease(string leaseToken)
        {
            var result = await m_FloatingLicensingService.RenewFloatingLease(leaseToken);
            if (!result.Success)
            {
                m_Logger.LogError("Could not renew floating lease {LeaseToken}: {Error}", leaseToken, result.Error);
                return k_RenewRetryDelay;
            }

            if (result.Value.State == LicenseLeaseState.Expired)
            {
                m_Logger.LogWarning("Floating lease {LeaseToken} has expired", leaseToken);
                return AsyncTimer.Never;
            }

            m_Lease = result.Value;
            return DelayUntil(result.Value.ExpirationTime);
        }

        static TimeSpan DelayUntil(DateTime time)
        {
            var delay = time.ToUniversalTime() - DateTime.UtcNow;
            return delay > k_RenewRetryDelay ? delay : k_RenewRetryDelay;
        }

        /// <summary>
        /// Leaves the lease's queue; the last member returns it to the server and removes its
        /// licence file. Callers hold m_LeaseLock.
        /// </summary>
        async Task<bool> ReleaseFloatingLease()
        {
            if (m_CrossProcessFloating == null)
            {
                return false;
            }

            var leaseToken = m_LeaseToken;
            m_RenewTimer?.Dispose();
            m_RenewTimer = null;
            var isLast = m_CrossProcessFloating.QuitQueueAndCheckIfLast();
            m_CrossProcessFloating.StartRenewFloating -= StartRenewing;
            m_CrossProcessFloating.Dispose();
            m_CrossProcessFloating = null;
            m_Lease = null;
            m_LeaseToken = null;
            if (!isLast)
            {
                m_Logger.LogInformation("Floating lease {LeaseToken} is still used by another process", leaseToken);
                return false;
            }

            var result = await m_FloatingLicensingService.ReleaseFloatingLease(leaseToken);
            if (!result.Success)
            {
                m_Logger.LogError("Could not return floating lease {LeaseToken}: {Error}", leaseToken, result.Error);
                return false;
            }

            var licenseFilePath = LicensingClientPaths.BuildFloatingLicenseFilePath(leaseToken);
            try
            {
                File.Delete(licenseFilePath);
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Could not remove license file {LicenseFilePath}", licenseFilePath);
            }

            if (!TryUpdateResolver(out var errorMessage))
            {
                m_Logger.LogError("Could not update the resolver after returning the floating lease: {Error}", errorMessage);
            }

            return true;
        }

        public void Dispose()
        {
            foreach (var watcher in m_Watchers)
            {
                watcher.OnDirectoryUpdate -= OnLicenseFolderUpdate;
                watcher.Dispose();
            }
            m_Watchers.Clear();

            m_LeaseLock.Wait();
            try
            {
                ReleaseFloatingLease().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            finally
            {
                m_LeaseLock.Release();
            }
        }
    }
}
