using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Checks entitlement data against the current context. Every key of RequiredContext must be
    /// supplied by the context provider with the same value; a key the provider cannot supply
    /// counts as a mismatch. Data that requires no key is valid on any machine (e.g. a ULF without
    /// hardware check).
    /// </summary>
    public class ContextValidator : IContextValidator
    {
        private const string k_LegacyKeyPrefix = "Legacy.";
        private const string k_MissingKey = "missing";
        private const string k_DifferentValue = "mismatch";

        private readonly IContextProvider m_ContextProvider;
        private readonly ILogger<ContextValidator> m_Logger;

        public ContextValidator(IContextProvider contextProvider, ILogger<ContextValidator> logger)
        {
            m_ContextProvider = contextProvider;
            m_Logger = logger;
        }

        /// <summary>
        /// When contextValidation is given it is filled in: the licence type, whether the data is a
        /// server's signing delegation, and the keys that did not match (each named with
        /// "missing" or "mismatch", never with a value).
        /// </summary>
        public bool IsValidInContext(IContextBoundData contextBoundData, ContextValidation contextValidation = null)
        {
            var requiredContext = contextBoundData.RequiredContext?.ToList() ?? new List<KeyValuePair<string, string>>();
            var mismatches = new Dictionary<string, string>();
            var anyKeySupported = false;
            foreach (var (key, requiredValue) in requiredContext)
            {
                if (!m_ContextProvider.TryGetValue(key, out var currentValue) || currentValue == null)
                {
                    mismatches[key] = k_MissingKey;
                    continue;
                }

                anyKeySupported = true;
                if (!string.Equals(currentValue, requiredValue, StringComparison.Ordinal))
                {
                    mismatches[key] = k_DifferentValue;
                }
            }

            if (contextValidation != null)
            {
                contextValidation.LicenseType = (contextBoundData as IEntitlementGroup)?.LicenseType;
                contextValidation.IsServerLicense = contextBoundData is SigningDelegation;
                contextValidation.NoKeyInLicenseContext = requiredContext.Count == 0;
                contextValidation.NoLicenseContextKeySupported = requiredContext.Count != 0 && !anyKeySupported;
                contextValidation.IsLegacyMachineBindingFailedValidation = mismatches.Keys.Any(k => k.StartsWith(k_LegacyKeyPrefix, StringComparison.Ordinal));
                contextValidation.IsNonLegacyMachineBindingRelatedFailedValidation = mismatches.Keys.Any(k => !k.StartsWith(k_LegacyKeyPrefix, StringComparison.Ordinal));
                contextValidation.BindingMismatches = mismatches;
            }

            return mismatches.Count == 0;
        }

        public ContextValidation GetContextValidation(IEntitlementGroup contextBoundData)
        {
            var contextValidation = new ContextValidation();
            IsValidInContext(contextBoundData, contextValidation);
            return contextValidation;
        }

        /// <summary>
        /// Adds to the group's ValidationErrors, each at most once: LicenseInvalidBindings when the
        /// context does not match (and reports the mismatch to analytics),
        /// LicenseGroupStartInFuture before ValidFrom, LicenseGroupIsExpired after ValidTo, else
        /// LicenseGroupOfflineValidityPeriodIsExpired after UpdateDate (never for a ULF).
        /// </summary>
        public void ComputeValidationErrors(IEntitlementGroup entitlementGroup)
        {
            var contextValidation = GetContextValidation(entitlementGroup);
            if (contextValidation.BindingMismatches.Count != 0 && AddOnce(entitlementGroup, EntitlementGroupError.LicenseInvalidBindings))
            {
                m_Logger.LogWarning("Entitlement group {Identifier} ({Path}) does not match this machine: {Keys}",
                    entitlementGroup.Identifier, entitlementGroup.Path, string.Join(", ", contextValidation.BindingMismatches.Keys));
                LicensingClientAnalytics.SendBindingErrors(contextValidation);
            }

            if (entitlementGroup.ValidFrom.HasValue && entitlementGroup.ValidFrom.Value > DateTime.UtcNow)
            {
                AddOnce(entitlementGroup, EntitlementGroupError.LicenseGroupStartInFuture);
            }

            if (entitlementGroup.IsEndDateExpired())
            {
                AddOnce(entitlementGroup, EntitlementGroupError.LicenseGroupIsExpired);
            }
            else if (entitlementGroup.IsUpdateDateExpired())
            {
                AddOnce(entitlementGroup, EntitlementGroupError.LicenseGroupOfflineValidityPeriodIsExpired);
            }
        }

        private static bool AddOnce(IEntitlementGroup entitlementGroup, EntitlementGroupError error)
        {
            if (entitlementGroup.ValidationErrors.Contains(error))
            {
                return false;
            }

            entitlementGroup.ValidationErrors.Add(error);
            return true;
        }
    }
}
