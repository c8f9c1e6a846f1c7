/*
 * Reads two client settings from the services configuration and turns them into usable values. The
 * license update interval is kept within 5 to 1440 minutes, and anything outside that range falls
 * back to the maximum. The auto-shutdown delay is converted from seconds to milliseconds. Both
 * values are read from configuration again on every property access rather than cached.
 */
using System;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Configuration;

namespace Quabevia.Licensing.Client
{
    public class LicensingClientConfiguration
    {
        readonly ILogger<LicensingClientConfiguration> m_Logger;
        internal const string AutoShutdownDelaySecondsConfigKey = "autoShutdownDelaySeconds";
        internal const string EnableProxyAutoconfigKey = "enableProxyAutoconfig";
        internal const bool EnableProxyAutoconfigDefault = false;
        readonly IServicesConfiguration m_Configuration;
        internal const string UpdateLicenseIntervalMinutesConfig = "licenseUpdateMaxIntervalMinutes";

        public const int k_MaximumEntitlementLicenseUpdateMinutes = 1440;  // 24 hours
        public const int k_MinimumEntitlementLicenseUpdateMinutes = 5;     // 5 minutes

        public LicensingClientConfiguration(ILogger<LicensingClientConfiguration> logger, IServicesConfiguration servicesConfiguration)
        {
            m_Configuration = servicesConfiguration;
            m_Logger = logger;
        }

        /// <summary>
        /// Despite "Minutes" in the name, the property returns a full TimeSpan built from the
        /// configured minute count.
        /// </summary>
        public TimeSpan LicenseUpdateIntervalMinutes
        {
            get
            {
                // When the key is absent the default is the maximum, 1440 minutes, so an
                // unconfigured client updates once a day.
                var updateIntervalInMinutes = m_Configuration.GetConfigurationOrDefault(UpdateLicenseIntervalMinutesConfig, k_MaximumEntitlementLicenseUpdateMinutes);
                // The bounds are inclusive, so 5 and 1440 are accepted. A value such as 3 or 2000
                // logs a warning and becomes 1440, not the nearest bound.
                if (updateIntervalInMinutes < k_MinimumEntitlementLicenseUpdateMinutes || updateIntervalInMinutes > k_MaximumEntitlementLicenseUpdateMinutes)
                {
                    m_Logger.LogWarning("Invalid value for {UpdateLicenseIntervalMinutesConfig} ({UpdateLicenseIntervalInMinutes}). Value should be between {MinimumEntitlementLicenseUpdateMinutes} and {MaximumEntitlementLicenseUpdateMinutes}. Using default value {DefaultEntitlementLicenseUpdateMinutes}", UpdateLicenseIntervalMinutesConfig, updateIntervalInMinutes, k_MinimumEntitlementLicenseUpdateMinutes, k_MaximumEntitlementLicenseUpdateMinutes, k_MaximumEntitlementLicenseUpdateMinutes);
                    updateIntervalInMinutes = k_MaximumEntitlementLicenseUpdateMinutes;
                }
                return TimeSpan.FromMinutes(updateIntervalInMinutes);
            }
        }

        public double AutoShutdownMs
        {
            get
            {
                // With no configuration object the delay is 0 ms.
                if (m_Configuration == null)
                {
                    return 0.0;
                }

                // The setting is in seconds: 2.5 becomes 2500.0 ms, and a missing key gives 0.0.
                return m_Configuration.GetConfigurationOrDefault(AutoShutdownDelaySecondsConfigKey, 0.0) * 1000.0;
            }
        }
    }
}
