/*
 * Wraps a list of entitlement grant outcomes into one analytics event under the entitlementGrants
 * field. Each GrantItem is a flat copy of an audit item's entitlement key, group id, granted flag
 * and licensed-package flag, with fixed JSON names.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Quabevia.Licensing.Client.Audit;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class EntitlementGrantEvent : ClientEventBase {
        public const string EventTypeName = "licensing.client.entitlementGrant.v2";
        
        public EntitlementGrantEvent(IEnumerable<GrantItem> grantItems) : base(EventTypeName) {
            AddData("entitlementGrants", grantItems);
        }

        public class GrantItem {
            /// <summary>
            /// The parameterless constructor lets JSON deserialization and object initializers
            /// create items without an audit item.
            /// </summary>
            public GrantItem() {}
            public GrantItem(AuditItem auditItem)
            {
                EntitlementKey = auditItem.EntitlementIdentifier;
                EntitlementGroupId = auditItem.EntitlementGroupIdentifier;
                Granted = auditItem.Result;
                IsLicensedPackage = auditItem.IsLicensedPackage;
            }
            
            /// <summary>
            /// JsonPropertyName pins the wire names, so they stay the same whatever naming policy
            /// the serializer uses.
            /// </summary>
            [JsonPropertyName("entitlementKey")]
            public string EntitlementKey { get; set; }

            [JsonPropertyName("entitlementGroupId")]
            public string EntitlementGroupId { get; set; }

            [JsonPropertyName("granted")]
            public bool Granted { get; set; }
            
            [JsonPropertyName("isLicensedPackage")]
            public bool IsLicensedPackage { get; set; }
        }
    }
}
