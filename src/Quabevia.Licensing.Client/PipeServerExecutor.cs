using System;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Communication.Notifications;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Analytics;
using Quabevia.Licensing.Client.Services.Package;
using Quabevia.Licensing.Platform;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Timer = System.Timers.Timer;

namespace Quabevia.Licensing.Client
{
    /// <summary>
    /// Hosts the licensing pipe servers for one pipe name, keeps them running until ExitProgram is
    /// called, and exits on its own once the last editor disconnects unless auto shutdown is
    /// disabled.
    /// </summary>
    class PipeServerExecutor : IExecutor
    {
        Timer m_ExitTimer;

        readonly TextWriter m_Output;
        readonly ILogger<PipeServerExecutor> m_Logger;
        readonly LicensingClientConfiguration m_LicensingClientConfiguration;
        readonly ILicensingOrchestrator m_Orchestrator;
        readonly ILicensePeriodicUpdateService m_PeriodicUpdateService;
        readonly ILicenseOfflineValidityEndingPeriodicNotifierService m_LicenseExpirationNotifierService;
        readonly IOptOutConfigPeriodicUpdateService m_OptOutConfigUpdateScheduler;
        readonly IPackageService m_PackageService;
        readonly IPackageEnforcer m_PackageEnforcer;
        readonly IMultiClientPipeServerFactory<MultiClientPipeServer> m_ServerFactory;
        readonly IMultiClientPipeServerFactory<NotificationsPipeServer> m_NotificationServerFactory;

        readonly string m_PipeName;
        readonly bool m_DisableAutoShutdown;

        internal MultiClientPipeServer m_Server;
        internal NotificationsPipeServer m_NotificationServer;

        /// <summary>
        /// Set once to release RunAsync's wait; nothing resets it after construction, so a shutdown
        /// request cannot be undone.
        /// </summary>
        readonly ManualResetEvent m_ShouldExit = new ManualResetEvent(false);
        readonly ManualResetEvent m_Started = new ManualResetEvent(false);
        /// <summary>
        /// Live editor connections on the main pipe, changed only under m_ConnectionLock because
        /// connect and disconnect events can arrive on different threads.
        /// </summary>
        int m_ConnectionCount;
        readonly object m_ConnectionLock = new object();

        public WaitHandle Started => m_Started;

        public PipeServerExecutor(
            Options opts,
            TextWriter consoleOut,
            ILogger<PipeServerExecutor> logger,
            LicensingClientConfiguration licensingClientConfiguration,
            ILicensingOrchestrator orchestrator,
            ILicensePeriodicUpdateService periodicUpdateService,
            ILicenseOfflineValidityEndingPeriodicNotifierService licenseExpirationNotifierService,
            IOptOutConfigPeriodicUpdateService optOutConfigUpdateScheduler,
            IPackageService packageService,
            IPackageEnforcer packageEnforcer,
            IMultiClientPipeServerFactory<MultiClientPipeServer> serverFactory,
            IMultiClientPipeServerFactory<NotificationsPipeServer> notificationServerFactory)
        {
            m_Output = consoleOut;
            m_Logger = logger;
            m_LicensingClientConfiguration = licensingClientConfiguration;
            m_Orchestrator = orchestrator;
            m_PeriodicUpdateService = periodicUpdateService;
            m_LicenseExpirationNotifierService = licenseExpirationNotifierService;
            m_OptOutConfigUpdateScheduler = optOutConfigUpdateScheduler;
            m_PackageService = packageService;
            m_PackageEnforcer = packageEnforcer;
            m_ServerFactory = serverFactory;
            m_NotificationServerFactory = notificationServerFactory;

            m_PipeName = opts.NamedPipe;
            m_DisableAutoShutdown = opts.DisableAutoShutdown;
            m_ShouldExit.Reset();

            // Created disabled; it only runs after the connection count drops to zero, and its
            // Elapsed handler requests exit rather than killing the process.
            m_ExitTimer = new Timer();
            m_ExitTimer.Elapsed += (sender, args) => ExitProgram();
            m_ExitTimer.Enabled = false;
        }

        public async System.Threading.Tasks.Task<ExitCode> RunAsync()
        {
            // The mutex is keyed by pipe name, so a second client on the same pipe name exits here
            // before touching license state or opening pipes.
            using var globalMutex = new GlobalMutex(m_Logger, m_PipeName);
            if (!globalMutex.MutexAcquired)
            {
                m_Logger.LogError("Failed to acquire global mutex {PipeName}.\nAnother instance of Quabevia.Licensing.Client is already running.", m_PipeName);
                m_Output.WriteLine($"Failed to acquire global mutex {this.m_PipeName}.\nAnother instance of Quabevia.Licensing.Client is already running.");
                return ExitCode.InstanceAlreadyRunning;
            }
            // Ctrl-C goes through the same exit path as auto shutdown so the finally block still
            // disposes the servers and services.
            Console.CancelKeyPress += (sender, args) =>
            {
                // Prevent program from exiting abruptly
                args.Cancel = true;
                ExitProgram();
            };
            // Initialize the licensing orchestrator
            // This needs to happen before we create the PipeServer so that we can load up the current state of the license
            // The orchestrator will then watch for license state changes to handle throttling and activations
            if (!m_Orchestrator.TryInitialize(out var orchestratorInitializeError))
            {
                m_Output.WriteLine(orchestratorInitializeError);
                return ExitCode.OrchestratorInitializationFailed;
            }

            // Start the license periodic update service
            // Ensures that the license is periodically checked for updates
            m_PeriodicUpdateService.StartLicenseWatch();

            // Start periodic expiration notification service for current license
            m_LicenseExpirationNotifierService.Start();

            // Start the updated cached opt out config
            m_OptOutConfigUpdateScheduler.Start();

            // Initialize the Package Service (PACL)
            if (!m_PackageService.TryInitialize(out var errorMessage))
            {
                m_Logger.LogError($"An error occurred while initializing PACL: {errorMessage}");
            }
            // Start the package periodic updates and enforcement
            m_PackageEnforcer.StartPeriodicUpdates();

            // Usage of pipes on MacOS can block the current thread and never yield
            // to another thread (such as the main thread) until a connection is established.
            //
            // Under this circumstance, calling m_ShouldExit.Set from "Main" will block indefinitely
            // waiting for this thread to yield.
            //
            // Forcing this task to run asynchronously will yield running this in the thread pool
            // and freeing up the main thread.
            await System.Threading.Tasks.Task.Yield();

            // Any exception while creating or starting the servers becomes
            // MultiClientPipeServerStartFailed instead of escaping to the caller.
            try
            {
                // Notifications use a separate pipe derived from the main name, e.g. "foo" gives
                // "foo-notifications".
                var notificationServerPipeName = m_PipeName + "-notifications";

                // Both servers are created with the same value of 20.
                m_Server = m_ServerFactory.Create(m_PipeName, 20);
                m_NotificationServer = m_NotificationServerFactory.Create(notificationServerPipeName, 20);

                var fullPath = PlatformHelper.GetPipeFullPath(m_PipeName);

                m_Output.WriteLine("Starting IPC server.");

                // Handlers are attached before Start, so every client that connects is counted.
                m_Server.PipeConnected += OnClientConnected;
                m_Server.PipeDisconnected += OnClientDisconnected;

                m_Server.Start();
                m_NotificationServer.Start();

                m_Output.WriteLine($"Waiting for clients to connect on {fullPath}, press Ctrl-C to exit.");

                // Notify any subscribers that the server has been initialized and started
                m_Started.Set();
                try
                {
                    // Blocks this pool thread until ExitProgram sets the event; an interrupted
                    // wait is treated as a normal exit.
                    m_ShouldExit.WaitOne();
                }
                catch (ThreadInterruptedException)
                {
                }

                return ExitCode.Success;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "An unexpected error has occurred while running the pipe server");
                m_Output.WriteLine(ex.Message);
                return ExitCode.MultiClientPipeServerStartFailed;
            }
            finally
            {
                // If a factory throws, a server field is still null here and is skipped.
                m_Server?.Dispose();
                m_NotificationServer?.Dispose();

                m_Orchestrator.Dispose();
                m_PackageEnforcer.Dispose();
                m_PeriodicUpdateService.Dispose();
                m_ExitTimer.Dispose();

                m_Output.WriteLine("Shut down.");
            }
        }

        void OnClientConnected(object sender, IPipeHandler pipeHandler)
        {
            // Connect and disconnect each change the count and the timer under one lock, so the
            // timer is never armed after a client has connected.
            lock (m_ConnectionLock)
            {
                m_ConnectionCount++;
                StopExitTimer();
            }
        }

        public MultiClientPipeServer Server => m_Server;

        void OnClientDisconnected(object sender, IPipeHandler pipeHandler)
        {
            // Only the transition to zero arms the timer; a count already below zero, or one
            // connection among several, leaves it stopped.
            lock (m_ConnectionLock)
            {
                if (--m_ConnectionCount == 0)
                {
                    string autoShutdownMessage = TryStartExitTimer()
                        ? "Starting licensing client's exit timer"
                        : "Auto shutdown is disabled";
                    m_Logger.LogInformation("{AutoShutdownMessage}", autoShutdownMessage);
                }
            }
        }

        public void ExitProgram()
        {
            m_ShouldExit.Set();
        }

        public bool TryStartExitTimer()
        {
            if (m_DisableAutoShutdown)
            {
                return false;
            }

            var autoShutdownMs = m_LicensingClientConfiguration.AutoShutdownMs;
            // A negative configured delay turns off auto shutdown for this disconnect, the same as
            // the DisableAutoShutdown option.
            if (autoShutdownMs < 0d)
            {
                m_Logger.LogInformation("{AutoShutdownMs} is a negative value. Disabling auto shutdown", autoShutdownMs);
                return false;
            }

            // A delay under 0.001 ms counts as zero and exits immediately instead of arming a
            // timer with that interval.
            if (Math.Abs(autoShutdownMs) < 1E-3) // 0, within floating point tolerance
            {
                ExitProgram();
                return true;
            }

            // The interval is in milliseconds, so 300000 means exit five minutes after the last
            // disconnect unless a client reconnects first.
            m_ExitTimer.Interval = autoShutdownMs;
            m_ExitTimer.Enabled = true;

            return true;
        }

        public void StopExitTimer()
        {
            m_ExitTimer.Enabled = false;
        }
    }
}
