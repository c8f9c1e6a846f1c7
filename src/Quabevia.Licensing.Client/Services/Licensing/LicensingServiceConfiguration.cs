/*
 * Reads the licensing client's settings by key from an optional IServicesConfiguration and turns
 * them into typed values: the service base URL, the toolset name, the offline validity
 * notification days and the request timeout. No value is cached: each property reads the
 * configuration again on every access, so a changed configuration is seen on the next read. A
 * missing configuration or key gives null, or the default in the case of the timeout. IsValid
 * depends on the base URL alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Platform;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Client.Services.Licensing
{
    public class LicensingServiceConfiguration
    {
        private readonly ILogger<LicensingServiceConfiguration> m_Logger;

        /// <summary>
        /// These keys are looked up in the services configuration. InvalidErrorMessage embeds the
        /// base URL key at compile time.
        /// </summary>
        internal const string LicensingServiceBaseUrlConfigKey = "licensingServiceBaseUrl";

        internal const string LicensingServiceTimeoutSecondsConfigKey = "licensingServiceTimeoutSec";

        internal const string ToolsetConfigKey = "toolset";

        internal const string InvalidErrorMessage = "Invalid servicesConfiguration for licensing. Make sure the " +
            LicensingServiceBaseUrlConfigKey +
            " servicesConfiguration is a valid URL";

        internal const string OfflineValidityEndingNotificationIntervalDaysKey = "offlineValidityEndingNotificationIntervalDays";

        /// <summary>
        /// Timeout bounds in seconds: a configured value outside 10 to 300 is clamped, and 60 is
        /// used when none is configured.
        /// </summary>
        private const int k_DefaultLicensingServerTimeoutSeconds = 60;
        private const int k_MinimumLicensingServerTimeoutSeconds = 10;
        private const int k_MaximumLicensingServerTimeoutSeconds = 300;

        private readonly IServicesConfiguration? m_ServicesConfiguration;

        public LicensingServiceConfiguration(ILogger<LicensingServiceConfiguration> logger, IServicesConfiguration? servicesConfiguration, ClientContextConfiguration? clientContextConfiguration = null)
        {
            m_ServicesConfiguration = servicesConfiguration;
            m_Logger = logger;
            // The registered instance is shared (e.g. with the remote audit), so a key chosen here
            // holds for its users too.
            ClientContextConfiguration = clientContextConfiguration ?? new ClientContextConfiguration(servicesConfiguration);
        }

        public Uri? LicensingServiceBaseUrl
        {
            get
            {
                if (m_ServicesConfiguration == null)
                    return null;

                // The URL must both be present and pass CommonUtils.TryGetValidServiceUrl. A
                // present but rejected value gives null, the same as a missing one, which makes
                // IsValid false.
                if (m_ServicesConfiguration.TryGetConfiguration(LicensingServiceBaseUrlConfigKey, out string baseUrl) && CommonUtils.TryGetValidServiceUrl(baseUrl, out var serviceUrl))
                {
                    return serviceUrl;
                }

                return null;
            }
        }

        public string? Toolset
        {
            get
            {
                if (m_ServicesConfiguration == null)
                    return null;

                if (!m_ServicesConfiguration.TryGetConfiguration(ToolsetConfigKey, out string toolset))
                    return null;

                return toolset;
            }
        }

        public IList<double>? OfflineValidityEndingNotificationIntervalDays
        {
            get
            {
                try
                {
                    // The value is a comma-separated list such as "7,1,3", parsed with the current
                    // culture and sorted largest first, giving 7, 3, 1. An empty value gives an
                    // empty list and a missing key gives null. Any parse error, such as in "7,x",
                    // is logged and also gives null.
                    if (m_ServicesConfiguration.TryGetConfiguration(OfflineValidityEndingNotificationIntervalDaysKey, out string offlineValidityEndingNotificationIntervalDays))
                    {
                        return string.IsNullOrEmpty(offlineValidityEndingNotificationIntervalDays)
                            ? new List<double>()
                            : offlineValidityEndingNotificationIntervalDays
                                .Split(',')
                                .Select(Convert.ToDouble)
                                .OrderByDescending(x => x)
                                .ToList();
                    }
                }
                catch (Exception e)
                {
                    m_Logger.LogError(e, "Could not parse {ConfigKey}, exceptionMessage: {ExceptionMessage}", OfflineValidityEndingNotificationIntervalDaysKey, e.Message);
                }

                return null;
            }
        }

        public TimeSpan LicensingServiceTimeout
        {
            get
            {
                int? timeoutSeconds = k_DefaultLicensingServerTimeoutSeconds;
                // If the lookup succeeds with a null value, timeoutSeconds stays null and skips
                // the clamp below, and the final ?? turns it into 60.
                if (m_ServicesConfiguration == null || !m_ServicesConfiguration.TryGetConfiguration(LicensingServiceTimeoutSecondsConfigKey, out timeoutSeconds))
                    timeoutSeconds = k_DefaultLicensingServerTimeoutSeconds;

                if (timeoutSeconds is < k_MinimumLicensingServerTimeoutSeconds or > k_MaximumLicensingServerTimeoutSeconds)
                {
                    m_Logger.LogWarning(
                        "Capping {LicensingServiceTimeoutSecondsConfigKey}'s value of {TimeoutSeconds} to be between {MinimumLicensingServerTimeoutSeconds} and {MaximumLicensingServerTimeoutSeconds}",
                        LicensingServiceTimeoutSecondsConfigKey,
                        timeoutSeconds,
                        k_MinimumLicensingServerTimeoutSeconds,
                        k_MaximumLicensingServerTimeoutSeconds);

                    // Clamping example: 5 becomes 10 and 600 becomes 300, each with a warning that
                    // logs the original value.
                    timeoutSeconds = Math.Min(k_MaximumLicensingServerTimeoutSeconds, Math.Max(timeoutSeconds.Value, k_MinimumLicensingServerTimeoutSeconds));
                }

                return TimeSpan.FromSeconds(timeoutSeconds ?? k_DefaultLicensingServerTimeoutSeconds);
            }
        }

        public ClientContextConfiguration ClientContextConfiguration
        {
            get;
        }

        public bool IsValid
        {
            get
            {
                return LicensingServiceBaseUrl != null;
            }
        }
    }
}
