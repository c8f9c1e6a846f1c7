/*
 * Builds the analytics payload reported when an entitlement group is loaded or changes. The
 * constructor passes each argument to AddData under a fixed key from the constants below. The file
 * name, group id, validation errors, license type, product and reason are always recorded. The
 * organization id, item component key and the three dates are recorded only when present, so
 * consumers must treat those keys as optional. Enums are sent by name, and dates are converted
 * with ToUnixTimeMilliseconds before they are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class EntitlementGroupLoadedEvent : ClientEventBase
    {
        public const string EventTypeName = "licensing.client.entitlementGroupLoaded.v2";

        /// <summary>
        /// Payload keys; renaming one changes the field name that consumers of the event receive.
        /// </summary>
        private const string k_KeyLicenseFileName = "licenseFileName";
        private const string k_KeyEntitlementGroupId = "entitlementGroupId";
        private const string k_KeyValidFrom = "validFrom";
        private const string k_KeyValidTo = "validTo";
        private const string k_KeyValidationErrors = "validationErrors";
        private const string k_KeyProductName = "productName";
        private const string k_KeyProductType = "productType";
        private const string k_KeyReason = "reason";
        private const string k_KeyItemComponentKey = "itemComponentKey";
        private const string k_KeyOrganizationId = "organizationId";
        private const string k_KeyLicenseType = "licenseType";
        private const string k_KeyUpdateDate = "updateDate";
        
        public EntitlementGroupLoadedEvent(string licenseFileName, string entitlementGroupId, IEnumerable<EntitlementGroupError> validationErrors,
            DateTime? validFrom, DateTime? validTo, LicenseType? licenseType, string productName, string productType, EntitlementGroupChangeReason reason, string orgId = "", DateTime? updateDate = null, string itemComponentKey = "")
            : base(EventTypeName)
        {
            AddData(k_KeyLicenseFileName, licenseFileName);
            AddData(k_KeyEntitlementGroupId, entitlementGroupId);
            // Each error is stored as its ToString text in an array. A null validationErrors makes
            // Select throw ArgumentNullException, so callers must pass an empty sequence instead.
            AddData(k_KeyValidationErrors, validationErrors.Select((e) => e.ToString()).ToArray());
            // A null license type is still added, with a null value, unlike the optional keys
            // further down.
            AddData(k_KeyLicenseType, licenseType?.ToString("G"));
            AddData(k_KeyProductName, productName);
            AddData(k_KeyProductType, productType);
            // Format G gives the member name, so FirstLoad is sent as "FirstLoad" and not as 8.
            AddData(k_KeyReason, reason.ToString("G"));

            // Null and empty strings, the default, both leave the key out entirely.
            if (!string.IsNullOrEmpty(orgId))
            {
                AddData(k_KeyOrganizationId, orgId);
            }
            
            if (!string.IsNullOrEmpty(itemComponentKey))
            {
                AddData(k_KeyItemComponentKey, itemComponentKey);
            }

            if (updateDate.HasValue)
            {
                AddData(k_KeyUpdateDate, updateDate.Value.ToUnixTimeMilliseconds());
            }

            if (validFrom.HasValue)
            {
                AddData(k_KeyValidFrom, validFrom.Value.ToUnixTimeMilliseconds());
            }

            if (validTo.HasValue)
            {
                AddData(k_KeyValidTo, validTo.Value.ToUnixTimeMilliseconds());
            }
        }
    }
}
