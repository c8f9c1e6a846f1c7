/*
 * Holds the field, context and error-type names shared by client analytics, plus helpers that
 * create events and spans. Each Send helper builds its event and calls Send right away, while the
 * span helpers only construct and return the span, leaving the caller to set results on it. Grant
 * reporting goes through an EntitlementGrantCache, which filters out pairs already reported and
 * records the new ones. Binding validation is reduced to one error type and forwarded through
 * SendError, whereas configuration errors are queued until the analytic service has been
 * initialized.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Client.Audit;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Client.Analytics;

namespace Quabevia.Licensing.Client.Analytics
{
    public static class LicensingClientAnalytics
    {
        /// <summary>
        /// These names of environment variables and configuration keys are not read anywhere in
        /// this class.
        /// </summary>
        public const  string   UserAgentEnvironmentVariable = "QUABEVIA_LICENSING_USER_AGENT";
        public const  string   UserAgentBokkenEnvironmentVariable = "QUABEVIA_THISISABUILDMACHINE";
        public const string LicensingClientDisableAnalyticsConfigKey = "licensingDisableAnalytics";
        public const string AnalyticsOptOutStatusCacheConfigKey = "optOutAnalyticsCache";


        /// <summary>
        /// ClientEventBase and ClientSpanBase write these three keys from the current Activity, so
        /// renaming one changes that field on every client event and span.
        /// </summary>
        public const string CommonFieldTs = "ts";
        public const string CommonFieldEventId = "eventId";
        public const string CommonFieldParentId = "parentId";

        // context
        public const string TraceContextProductAgentKey         = "productAgent";
        /// <summary>
        /// Unlike the other four context keys, session has no setter on ClientSpanBase.
        /// </summary>
        public const string TraceContextSessionKey              = "session";
        public const string TraceContextOperationKey            = "operation";
        public const string TraceContextTransactionIdKey        = "transactionId";
        public const string TraceContextExternalCorrelationIdKey = "externalCorrelationId";

        // State definition
        public const string ErrorBindingValidation  = "BindingValidation";
        /// <summary>
        /// These error type names go in as the first argument of SendError; ErrorBindingValidation
        /// is also the prefix to which SendBindingErrors appends a second level.
        /// </summary>
        public const string ErrorTopHandler = "TopApplicationError";
        public const string ErrorConfiguration = "ConfigurationFileLoad";
        public const string ErrorIpcError = "IpcError";

        //Events
        public static ClientProcessSpan ClientProcessSpanStart() => new ClientProcessSpan();

        /// <summary>
        /// The event is returned after it has been sent, so the caller still holds the instance.
        /// </summary>
        public static ClientStartEvent SendClientStartEvent(
            IEnumerable<string> args,
            IEnumerable<KeyValuePair<string, string>> configurations)
        {
            var clientStart = new ClientStartEvent(args, configurations);
            clientStart.Send();
            return clientStart;
        }

        public static void SendIpcStartListeningEvent(string ipcServerType, bool isPrimary)
        {
            var ipcStartEvent = new IpcStartListeningEvent(ipcServerType, isPrimary);
            ipcStartEvent.Send();
        }

        /// <summary>
        /// Null groups are ignored. Path must be non-null here, or FileInfo throws; only the file
        /// name is sent, not the directory.
        /// </summary>
        public static void SendEntitlementGroupLoadedEvent(IEntitlementGroup entitlementGroup, EntitlementGroupChangeReason reason)
        {
            if (entitlementGroup == null)
                return;

            // FileInfo.Name keeps only the last path segment, e.g. "/x/y/group.xml" becomes
            // "group.xml"; null ValidationErrors are replaced with an empty sequence, so the event
            // never receives a null list.
            var filename = new FileInfo(entitlementGroup.Path).Name;
            // Two fields are sent as empty strings.
            var groupLoadedEvent = new EntitlementGroupLoadedEvent(filename, entitlementGroup.Identifier,
                entitlementGroup.ValidationErrors ?? Enumerable.Empty<EntitlementGroupError>(), entitlementGroup.ValidFrom,
                entitlementGroup.ValidTo, entitlementGroup.LicenseType, entitlementGroup.ProductName,
                entitlementGroup.ProductType, reason, "", entitlementGroup.UpdateDate, "");
            groupLoadedEvent.Send();
        }

        /// <summary>
        /// Like the three span factories below, this creates the span but does not send it.
        /// </summary>
        public static ClientCliCommandSpan ClientCliCommandSpan(string command)
        {
            return new ClientCliCommandSpan(command);
        }

        /// <summary>
        /// The ClientSpanBase constructor reads Activity at this moment, so eventId, parentId and
        /// ts come from whatever Activity is available when this factory is called.
        /// </summary>
        public static BackgroundProcessSpan BackgroundProcessSpan(string processName, string operation)
        {
            return new BackgroundProcessSpan(processName, operation);
        }

        public static IpcConnectionSpan IpcConnectionSpan(int connectionCount, string sessionId, string ipcServerType)
        {
            return new IpcConnectionSpan(connectionCount, sessionId, ipcServerType);
        }

        public static IpcRequestSpan IpcRequestSpan()
        {
            return new IpcRequestSpan();
        }

        /// <summary>
        /// sends entitlement grant events if grantCache is set
        /// </summary>
        public static void SendNewEntitlementGrants(EntitlementGrantCache entitlementGrantCache, IEnumerable<AuditItem> auditItems)
        {
            // A null cache turns grant reporting off; the method returns without sending and
            // without throwing.
            if (entitlementGrantCache == null)
                return;

            // This call also records each returned pair in the cache, so a second call with the
            // same audit items returns nothing and no event is sent.
            var currentGrants = entitlementGrantCache.GetNewGrantSinceLastAuditAndUpdateCache(auditItems);
            // When there are no new pairs, no EntitlementGrantEvent is built or sent.
            if (currentGrants.Any())
            {
                var entitlementGrantEvent = new EntitlementGrantEvent(currentGrants);
                entitlementGrantEvent.Send();
            }
        }

        /// <summary>
        /// additionalData is passed through unchanged and may be null, as it is from
        /// SendTopApplicationError and from SendIpcError's default.
        /// </summary>
        public static void SendError(string errorType, string errorMessage, IDictionary<string, object> additionalData)
        {
            var errorEvent = new ClientErrorEvent(errorType, errorMessage, additionalData);
            errorEvent.Send();
        }

        /// <summary>
        /// Every call sends an error event, even when no flag is set and the result falls through
        /// to the default arm.
        /// </summary>
        public static void SendBindingErrors(ContextValidation contextValidation)
        {
            // Either flag means the binding check was skipped, not failed.
            var skippedContext = contextValidation.NoKeyInLicenseContext || contextValidation.NoLicenseContextKeySupported;
            // Order matters: the first matching arm wins, so a ULF license with no key is reported
            // as UlfNoHardwareCheck, not NoKeyInLicenseContext.
            var (secondLevelErrorType, errorMessage) = contextValidation switch
            {
                { NoKeyInLicenseContext: true, LicenseType: Quabevia.Licensing.EntitlementResolver.License.Xml.Schema.LicenseType.ULF } => ("UlfNoHardwareCheck", "Skipped validation check"),
                { NoKeyInLicenseContext: true } => ("NoKeyInLicenseContext", "Skipped validation check"),
                { NoLicenseContextKeySupported: true } => ("NoLicenseContextKeySupported", "Skipped validation check"),
                { IsLegacyMachineBindingFailedValidation: true } => ("IsLegacyMachineBindingFailedValidation", string.Empty),
                { IsNonLegacyMachineBindingRelatedFailedValidation: true } => ("IsNonLegacyMachineBindingRelatedFailedValidation", string.Empty),
                _ => ("", string.Empty)
            };

            // e.g. "BindingValidation.NoKeyInLicenseContext"; with no match it is just
            // "BindingValidation".
            var errorType = string.IsNullOrEmpty(secondLevelErrorType) ? ErrorBindingValidation : $"{ErrorBindingValidation}.{secondLevelErrorType}";

            // When LicenseType is null, licenseType is sent as null; otherwise "G" gives the enum
            // member name, e.g. "ULF". skippedContext is sent alongside both of the flags it was
            // built from.
            SendError(errorType, errorMessage, new Dictionary<string, object>
            {
                { "licenseType", contextValidation.LicenseType?.ToString("G") },
                { "isServerLicense", contextValidation.IsServerLicense },
                { "skippedContext", skippedContext },
                { "noLicenseContextKeySupported", contextValidation.NoLicenseContextKeySupported },
                { "noKeyInLicenseContext", contextValidation.NoKeyInLicenseContext },
                { "isLegacyFail", contextValidation.IsLegacyMachineBindingFailedValidation },
                { "isNonLegacyFail", contextValidation.IsNonLegacyMachineBindingRelatedFailedValidation },
                { "bindings", contextValidation.BindingMismatches }
            });
        }

        /// <summary>
        /// Unlike the other error helpers, this one does not go through SendError, and the event is
        /// built only when the factory is called.
        /// </summary>
        public static void SendConfigurationError(string configFileName, string exceptionMessage)
        {
            // Deferred through a factory, because a configuration failure can happen before the
            // analytic service is initialized.
            AnalyticService.SendEventAfterInitialization(() => new ClientErrorEvent(ErrorConfiguration, exceptionMessage, new Dictionary<string, object>()
            {
                { "configFileName", configFileName }
            }));
        }

        public static void SendTopApplicationError(string errorMessage)
        {
            // No extra data, so additionalData is sent as "".
            SendError(ErrorTopHandler, errorMessage, null);
        }

        /// <summary>
        /// additionalData defaults to null, so callers with no extra data can pass only the
        /// message.
        /// </summary>
        public static void SendIpcError(string errorMessage, IDictionary<string, object> additionalData = null)
        {
            SendError(ErrorIpcError, errorMessage, additionalData);
        }
    }
}
