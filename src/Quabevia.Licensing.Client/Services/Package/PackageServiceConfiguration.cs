/*
 * Builds the candidate URLs for fetching the PACL and reads the update interval and retry count
 * from the services configuration. The base URL setting and the licensing service URL each get the
 * current environment name plus ".xml" appended. The global URL always resolves, falling back to a
 * built-in host. GetPackageAccessControlListFetchingUrls orders the candidates for
 * PackageService.FindRemotePackageAccessControlList. The interval and retry getters replace
 * out-of-range values with defaults and log a warning.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client.Services.Package
{
    public class PackageServiceConfiguration
    {
        private readonly ILogger<PackageServiceConfiguration> m_Logger;

        internal const string GlobalPackageAccessControlListUrlKey = "license";
        internal const string BaseUrlConfig = "packageAccessControlListBaseUrl";

        internal const string UpdateRetryCountConfig = "packageAccessControlListUpdateRetryCount";
        /// <summary>
        /// The retry count must lie within 0 to 10 inclusive; 0 is accepted.
        /// </summary>
        internal const int DefaultUpdateRetryCount = 5;
        internal const int MinUpdateRetryCount = 0;
        internal const int MaxUpdateRetryCount = 10;

        internal const string UpdateIntervalHoursConfig = "packageAccessControlListUpdateIntervalHours";
        internal const double DefaultUpdateIntervalHours = 24;
        internal const double MinUpdateIntervalHours = 1;
        /// <summary>
        /// The interval in hours must lie within 1 to 168 (one week) inclusive.
        /// </summary>
        internal const double MaxUpdateIntervalHours = 24 * 7;

        private readonly IServicesConfiguration m_Configuration;
        private readonly IRunningOptions m_RunningOptions;
        private readonly LicensingServiceConfiguration m_LicensingServiceConfig;

        /// <summary>
        /// Used when the "license" setting is absent or fails TryGetValidServiceUrl.
        /// </summary>
        private const string k_DefaultPackageAclBaseUrl = "https://pacl-host.example";
        private const string k_DefaultPackageAclEndpointUrl = "licenses/v1/packages/acl";

        public PackageServiceConfiguration(ILogger<PackageServiceConfiguration> logger,
                                           IServicesConfiguration configuration,
                                           LicensingServiceConfiguration licensingServiceConfig,
                                           IRunningOptions runningOptions)
        {
            m_Logger = logger;
            m_Configuration = configuration;
            m_LicensingServiceConfig = licensingServiceConfig;
            m_RunningOptions = runningOptions;
        }

        public bool TryGetPackageAccessControlListUrl(out Uri? uri)
        {
            uri = null;

            if (m_Configuration.TryGetConfiguration(BaseUrlConfig, out string? uriString)
                && CommonUtils.TryGetValidServiceUrl(uriString, out var packageAclBaseUrl)
                && Uri.TryCreate($"{packageAclBaseUrl?.AbsoluteUri.TrimEnd('/')}/{m_RunningOptions.CurrentEnvironmentInfo.Name}.xml", UriKind.Absolute, out var packageAclUrl))
            {
                uri = packageAclUrl;
                return true;
            }

            return false;
        }

        public bool TryGetServerPackageAccessControlListUrl(out Uri? uri)
        {
            uri = null;

            if (m_LicensingServiceConfig.LicensingServiceBaseUrl != null
                && Uri.TryCreate($"{m_LicensingServiceConfig.LicensingServiceBaseUrl!.AbsoluteUri.TrimEnd('/')}/v1/packages/acl/{m_RunningOptions.CurrentEnvironmentInfo.Name}.xml", UriKind.Absolute, out var packageAclUrl))
            {
                uri = packageAclUrl;
                return true;
            }

            return false;
        }

        public bool TryGetGlobalPackageAccessControlListUrl(out Uri uri)
        {
            var baseUrl = m_Configuration.GetConfigurationOrDefault(GlobalPackageAccessControlListUrlKey, k_DefaultPackageAclBaseUrl);

            // An invalid configured value silently falls back to the default host; nothing is
            // logged.
            uri = CommonUtils.TryGetValidServiceUrl(baseUrl, out var tempUri) ? tempUri! : new Uri(k_DefaultPackageAclBaseUrl);
            uri = new Uri(uri, k_DefaultPackageAclEndpointUrl);
            return true;
        }

        public TimeSpan PackageAccessControlListUpdateInterval
        {
            get
            {
                var intervalHours = m_Configuration.GetConfigurationOrDefault(UpdateIntervalHoursConfig, DefaultUpdateIntervalHours);
                // Example: 200 hours exceeds 168, so it is logged and 24 hours is used; exactly 1
                // or 168 is accepted.
                if (intervalHours < MinUpdateIntervalHours || intervalHours > MaxUpdateIntervalHours)
                {
                    m_Logger.LogWarning("Invalid value for {UpdateIntervalHoursConfig} ({Hours}). Value should be between {MinUpdateIntervalHours:###} and {MaxUpdateIntervalHours:###}. Using default value {DefaultUpdateIntervalHours:###}",
                                                               UpdateIntervalHoursConfig, intervalHours, MinUpdateIntervalHours, MaxUpdateIntervalHours, DefaultUpdateIntervalHours);
                    intervalHours = DefaultUpdateIntervalHours;
                }

                return TimeSpan.FromHours(intervalHours);
            }
        }

        public int PackageAccessControlListUpdateRetryCount
        {
            get
            {
                var retryCount = m_Configuration.GetConfigurationOrDefault(UpdateRetryCountConfig, DefaultUpdateRetryCount);
                // Example: 11 is logged and replaced by 5.
                if (retryCount < MinUpdateRetryCount || retryCount > MaxUpdateRetryCount)
                {
                    m_Logger.LogWarning("Invalid value for {UpdateRetryCountConfig} ({RetryCount}). Value should be between {MinUpdateRetryCount} and {MaxUpdateRetryCount}. Using default value {DefaultUpdateRetryCount}",
                                                               UpdateRetryCountConfig, retryCount, MinUpdateRetryCount, MaxUpdateRetryCount, DefaultUpdateRetryCount);
                    retryCount = DefaultUpdateRetryCount;
                }

                return retryCount;
            }
        }

        public Queue<Uri> GetPackageAccessControlListFetchingUrls()
        {
            var queue = new Queue<Uri>();

            // The global URL is enqueued only when the base URL is not configured, and the server
            // URL, when present, always comes last, so the queue holds one or two URLs.
            if (TryGetPackageAccessControlListUrl(out var uri))
            {
                queue.Enqueue(uri!);
            }
            else if (TryGetGlobalPackageAccessControlListUrl(out uri))
            {
                queue.Enqueue(uri);
            }

            if (TryGetServerPackageAccessControlListUrl(out uri))
            {
                queue.Enqueue(uri!);
            }

            return queue;
        }
    }
}
