using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.Licensing;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Quabevia.Licensing.Ipc.Core;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client
{
    /// <summary>
    /// Logs environment and version details, sends startup analytics, runs the executor, and
    /// flushes analytics on every exit path.
    /// </summary>
    class Program
    {
        readonly Options               m_Options;
        readonly TextWriter            m_Output;
        readonly ILogger<Program>      m_Logger;
        readonly IRunningOptions       m_RunningOptions;
        readonly IServicesConfiguration m_ServicesConfig;
        readonly LicensingServiceConfiguration m_LicensingConfig;
        readonly AnalyticService m_AnalyticService;
        readonly IExecutor m_Executor;

        void LogOSVersion()
        {
            m_Logger.LogInformation("Current OS: " + PlatformHelper.RuntimeInfo.OSVersion);
        }

        void LogClientVersion()
        {
            Assembly clientAssembly = Assembly.GetEntryAssembly();
            // A missing informational version attribute gives an empty array, and that line is
            // then skipped.
            var infoVersionArray = clientAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute[];

            FileVersionInfo clientFileVersionInfo = FileVersionInfo.GetVersionInfo(clientAssembly.Location);

            if (infoVersionArray is { Length:>0 })
            {
                var productVersion = "Client product version: " + infoVersionArray[0].InformationalVersion;
                m_Logger.LogInformation(productVersion);
            }

            var assemblyVersion = clientAssembly.GetName()?.Version;
            if (assemblyVersion != null)
            {
                m_Logger.LogInformation($"Client assembly version: {assemblyVersion}");
            }

            if (clientFileVersionInfo.FileVersion != null)
            {
                m_Logger.LogInformation($"File version: {clientFileVersionInfo.FileVersion} ({clientAssembly.Location})");
            }
        }

        public IExecutor Executor => m_Executor;

        public Program(
            Options                opts,
            TextWriter             consoleOut,
            ILogger<Program>       logger,
            IRunningOptions        runningOptions,
            IServicesConfiguration servicesConfig,
            LicensingServiceConfiguration licensingServiceConfig,
            IExecutor              executor,
            AnalyticService        analyticService = null)
        {
            m_Options = opts;
            m_Output = consoleOut;
            m_Logger = logger;
            m_RunningOptions = runningOptions;
            m_ServicesConfig = servicesConfig;
            m_LicensingConfig = licensingServiceConfig;
            m_AnalyticService = analyticService;
            m_Executor = executor;

            m_Logger.LogInformation("cloudEnvironment: " + runningOptions.CurrentEnvironmentInfo.FullName);
            LogClientVersion();
            LogOSVersion();

            if (opts.DebugMode)
            {
                m_Logger.LogTrace("Debug mode enabled");
            }
        }

        /// <summary>
        /// Blocks the calling thread until the async run ends, so Main can return a plain exit
        /// code.
        /// </summary>
        public ExitCode Run() => RunAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        /// <summary>
        /// Exceptions are reported to analytics and swallowed; the exit code stays UnknownError
        /// unless the executor returned one.
        /// </summary>
        public virtual async Task<ExitCode> RunAsync()
        {
            using var clientRunningSpan = LicensingClientAnalytics.ClientProcessSpanStart();
            m_Logger.LogInformation("Analytics CorrelationId: " + clientRunningSpan.CorrelationId);
            var exitCode = ExitCode.UnknownError;
            try
            {
                //It can make sure the client not send traceparent to web request
                AppContext.SetSwitch("System.Net.Http.EnableActivityPropagation", false);
                LicensingClientAnalytics.SendClientStartEvent(m_Options.Args, m_ServicesConfig.GetConfigs());
                // This flush is not awaited, so startup does not wait for analytics to be sent.
                m_AnalyticService?.ForceFlush(-1).ConfigureAwait(false);
                // A configured licensing service base URL is what marks a closed network here.
                if (m_LicensingConfig.LicensingServiceBaseUrl != null)
                {
                    m_Logger.LogInformation("Closed network detected.");
                }
                exitCode = await m_Executor.RunAsync();
                return exitCode;
            }
            catch (Exception e)
            {
                LicensingClientAnalytics.SendTopApplicationError(e.Message);
            }
            finally
            {
                // Runs whether the executor returned or threw, so the span always records an exit
                // code before it is disposed.
                clientRunningSpan.SetExitCode((int)exitCode);
                clientRunningSpan.Dispose();
                // Waits up to 2000 before shutting down analytics, so shutdown is bounded even
                // when sending stalls.
                m_AnalyticService?.ShutDown(2000);
            }

            return exitCode;
        }
    }
}
