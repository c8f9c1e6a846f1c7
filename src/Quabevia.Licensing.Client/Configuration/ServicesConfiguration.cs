/*
 * Keeps the service configuration current by downloading a remote configuration for the selected
 * cloud environment and waiting for the bound IConfiguration to reload. The constructor picks the
 * environment, creates the folder for the cached remote file and reads an optional polling period.
 * If no cached file exists yet, it downloads once, in the background for production and blocking
 * otherwise, and then it starts a periodic loop that repeats the download. Dispose cancels the
 * shared token and waits for that loop. The TryGet and Get methods read from the same
 * IConfiguration, and ConfigurationUpdated fires after each reload that is seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Configuration
{
    public class ServicesConfiguration : IServicesConfiguration, IDisposable
    {
        internal const int k_DefaultDownloadTimeoutInMillisecond = 10000;
        /// <summary>
        /// Used when configurationPollingPeriod is missing or is not a valid TimeSpan.
        /// </summary>
        private static readonly TimeSpan k_DefaultPollingPeriod = TimeSpan.FromHours(1);
        internal const string ServicesConfigBaseUrlJsonPropertyName = "servicesConfigBaseUrl";
        internal const string ConfigurationPollingPeriodJsonPropertyName = "configurationPollingPeriod";

        private readonly CloudEnvironmentInfo m_CurrentEnvironmentInfo;

        private IConfiguration m_Config;
        private readonly IFileSystem m_FileSystem;
        private readonly IConfigurationLoader m_ClientConfigurationLoader;
        /// <summary>
        /// One token source cancels the polling timer, any download in progress and the reload
        /// wait.
        /// </summary>
        private readonly CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();
        private int m_DownloadTimeoutInMillisecond = k_DefaultDownloadTimeoutInMillisecond;
        private readonly ILogger<ServicesConfiguration> m_Logger;
        private readonly TimeSpan m_TimerPeriod = k_DefaultPollingPeriod;
        private readonly Task m_PollingLoop;
        private readonly string m_CachedRemoteConfigFilePath;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        internal event Action ConfigurationUpdated = () => { };
        
        public ServicesConfiguration(ILogger<ServicesConfiguration> logger, IConfiguration configuration,
            IFileSystem fileSystem, IConfigurationLoader configurationLoader, int downloadTimeOutInMillisecond = k_DefaultDownloadTimeoutInMillisecond)
        {
            m_DownloadTimeoutInMillisecond = downloadTimeOutInMillisecond;
            m_Logger = logger;
            m_Config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            m_FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            m_ClientConfigurationLoader = configurationLoader ?? throw new ArgumentNullException(nameof(configurationLoader));
            // A missing currentEnvironment falls back to "production", which also selects the
            // non-blocking first download below.
            var cloudEnvironment = this.GetConfigurationOrDefault("currentEnvironment", "production");
            m_CurrentEnvironmentInfo = new CloudEnvironmentInfo(cloudEnvironment);
            
            m_CachedRemoteConfigFilePath = QuabeviaPaths.GetCachedRemoteServicesConfigurationFilePath(m_CurrentEnvironmentInfo.Name);
            
            // Ensure config folder exists
            DirectoryInfo configDir = null; 
            try
            {
                configDir = new FileInfo(m_CachedRemoteConfigFilePath).Directory;
                // The pattern covers both a null directory and one not yet on disk; a failure to
                // create it is only logged, and construction goes on.
                if (configDir is not {Exists: true})
                {
                    configDir?.Create();
                }
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "Unable to create config directory {configDir?.FullName}. Exception: {Exception}",
                    configDir?.FullName ?? "UNKNOWN", ex);
            }


            // Parsed with TimeSpan.TryParse: "00:30:00" sets 30 minutes and "2.00:00:00" two days,
            // while an unparseable value silently keeps the one-hour default.
            if(TryGetConfiguration<string>(ConfigurationPollingPeriodJsonPropertyName, out var configFrequencyStr) &&
               TimeSpan.TryParse(configFrequencyStr, out var configuredPeriod))
            {
                m_TimerPeriod = configuredPeriod;
                m_Logger.LogInformation("Configuration polling period is set manually to: \"{TimerPeriod:g}\"", m_TimerPeriod);
            }
            
            // Only a missing cached file triggers an immediate download; when the file exists, the
            // first refresh waits for the first timer tick.
            if (!m_FileSystem.FileExists(m_CachedRemoteConfigFilePath))
            {
                if (m_CurrentEnvironmentInfo.Name == "production")
                {
                    // Fire and forget only if prod for backward compatibility.
#pragma warning disable CS4014
                    DownloadAndLoadRemoteConfigAsync();
#pragma warning restore CS4014
                }
                else
                {
                    // Blocks construction until the first download and reload finish or time out;
                    // the returned Result is not checked.
                    DownloadAndLoadRemoteConfigAsync().Wait();
                }
            }
            
            m_PollingLoop = PollingTimerAsync();
        }
        
        public void Dispose()
        {
            m_CancellationTokenSource?.Cancel();
            // Dispose returns only after the loop has exited, which relies on the cancellation
            // above reaching the running download or wait.
            m_PollingLoop?.Wait();
        }

        private async Task PollingTimerAsync()
        {
            try
            {
                using var timer = new PeriodicTimer(m_TimerPeriod);
                // The first download comes one full period after start; cancellation ends the wait
                // with an OperationCanceledException, which is caught below.
                while (await timer.WaitForNextTickAsync(m_CancellationTokenSource.Token))
                {
                    using var backgroundProcessSpan = LicensingClientAnalytics.BackgroundProcessSpan(nameof(ServicesConfiguration), nameof(DownloadAndLoadRemoteConfigAsync));
                    var result = await DownloadAndLoadRemoteConfigAsync();
                    if (!result.Success)
                    {
                        // Only failures are recorded on the span; nothing is set on success.
                        backgroundProcessSpan.SetExecutionResult(false, result.Error);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // timer got cancelled, exit gracefully
            }
        }

        private async Task<Result> DownloadAndLoadRemoteConfigAsync()
        {
            // The token is taken before the download, so a reload caused by the download is
            // detected even if it completes before the check below.
            var reloadToken = m_Config.GetReloadToken();
            // Construct Config URI
            var configUri = this.GetConfigurationOrDefault(ServicesConfigBaseUrlJsonPropertyName, 
                GetDefaultServicesConfigBaseUri());
            
            // Start Download
            await m_ClientConfigurationLoader.LoadRemoteConfigurationAsync(configUri, m_CurrentEnvironmentInfo.Name, m_CancellationTokenSource.Token);
            
            // Wait for config reload if not updated from cache
            // this could happen if the configuration files has not changed (dateTime etc. is the same)
            if (!reloadToken.HasChanged)
            {
                var stopwatch = Stopwatch.StartNew();

                m_Logger.LogDebug("Waiting for configuration to be reloaded");
                // SpinUntil blocks this thread, polling the token, for up to the download timeout;
                // it also stops early on cancellation, in which case the check below still reports
                // failure.
                SpinWait.SpinUntil(() => reloadToken.HasChanged || m_CancellationTokenSource.Token.IsCancellationRequested, m_DownloadTimeoutInMillisecond);
                if (!reloadToken.HasChanged)
                {
                    // Integer division: the default 10000 ms reads as 10 seconds, and 2500 ms
                    // would read as 2.
                    var errorMessage = $"Unable to reload configuration within {m_DownloadTimeoutInMillisecond / 1000} seconds";
                    m_Logger.LogWarning(errorMessage);
                    return Result.Fail(errorMessage);
                }
                m_Logger.LogDebug("Configuration updated in {Milliseconds} ms", stopwatch.ElapsedMilliseconds);
            }
            
            // Reached only when the token changed during the download or within the wait.
            ConfigurationUpdated();
            return Result.Ok();
        }

        public bool TryGetConfiguration<T>(string key, out T value)
        {
            // For a non-nullable value type T the null check cannot fail, so a missing key yields
            // true with default(T).
            value = m_Config.GetSection(key).Get<T>();
            return value != null;
        }

        public bool TryGetUtcDateTime(string key, out DateTime value)
        {
            value = m_Config.GetSection(key).Get<DateTime>();
            // A missing key gives default(DateTime) and returns false, as does a stored value
            // equal to DateTime.MinValue; a value of unspecified kind is treated as local time by
            // ToUniversalTime.
            if (value != default)
            {
                value = value.ToUniversalTime();
                return true;
            }

            return false;
        }

        public T GetConfigurationOrDefault<T>(string key, T defaultValue)
        {
            // Returns defaultValue when the key is missing.
            return m_Config.GetValue(key, defaultValue);
        }

        public IEnumerable<KeyValuePair<string, string>> GetConfigs()
        {
            // Flattens every section into key/value pairs, including section keys whose value is
            // null.
            return m_Config.AsEnumerable();
        }

        /// <summary>
        /// Used when servicesConfigBaseUrl is not configured.
        /// </summary>
        private Uri GetDefaultServicesConfigBaseUri() => k_DefaultServicesConfigBaseUri;
        private static readonly Uri k_DefaultServicesConfigBaseUri = new("https://public-cdn.example");
    }
}
