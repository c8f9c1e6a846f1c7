/*
 * Builds the analytics event sent when the client starts, reporting how long the process took to
 * get here, which double-dash command-line arguments were passed and which recognized
 * configuration keys are present. Configuration values are never recorded, only key names. Both
 * inputs are required, and a null one throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class ClientStartEvent : ClientEventBase
    {
        public const string EventTypeName = "licensing.client.clientStarted.v1";
        /// <summary>
        /// Allow list of configuration keys that may be reported; keys outside it are dropped from
        /// the event.
        /// </summary>
        private readonly string[] SupportedClientConfigKeys = new[]
        {
            "licensingDisableAnalytics",
            "licensingServiceBaseUrl",
            "licensingServiceTimeoutSec",
            "toolset",
            "licensingServiceBaseUrl",
            "licenseUpdateMaxIntervalMinutes",
            "autoShutdownDelaySeconds",
            "enableProxyAutoconfig",
            "configurationPollingPeriod",
            "servicesConfigBaseUrl",
            "packageAccessControlListBaseUrl",
            "packageAccessControlListUpdateRetryCount",
            "packageAccessControlListUpdateIntervalHours",
            "clientContextUserIdentifier",
            "clientContextMachineIdentifier",
            "useActiveDirectory",
            "useUserIdentity",
            "useLegacyMachineBindings",
            "entitlementCacheTimeoutInSeconds",
            "clientConnectTimeoutSec",
            "clientHandshakeTimeoutSec",
            "clientResolveEntitlementsTimeoutSec",
            "enableFloatingApi",
            "enableEntitlementLicensing",
            "replicationPeriod",
            "licenseStoreUrl",
            "replicationPeriod"
        };

        private const string k_KeyTimeToStartProcess = "timeToStartProcess";
        private const string k_KeyServicesConfig = "servicesConfig";
        private const string k_KeyClientArgs = "clientArgs";

        public ClientStartEvent(IEnumerable<string> commandLineOptions, IEnumerable<KeyValuePair<string, string>> configuration) : base(EventTypeName)
        {
            if (commandLineOptions == null)
            {
                throw new ArgumentNullException(nameof(commandLineOptions));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Elapsed time from the OS process start until this constructor runs, both taken in
            // UTC; a process started 1.5 s earlier gives 1500.
            var timeToStartProcess = DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime();
            AddData(k_KeyTimeToStartProcess, Convert.ToInt64(timeToStartProcess.TotalMilliseconds));
            // Keeps only arguments starting with "--" and strips that prefix, so "--verbose"
            // becomes "verbose" and "--port=80" becomes "port=80", while "-v" and bare values are
            // dropped.
            AddData(k_KeyClientArgs, commandLineOptions
                .Where(s => s.StartsWith("--"))
                .Select(s => s[2..^0]));

            // Only key names that also appear in the allow list are kept; Intersect yields each
            // such name once, in configuration order.
            AddData(k_KeyServicesConfig, configuration.Select(kv => kv.Key).Intersect(SupportedClientConfigKeys));
        }
    }
}
