using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver {
    /// <summary>
    /// A set of entitlements read from one licence (XML licence or ULF). Members with a body are
    /// shared defaults; a group class may declare its own (UlfLicenseEntitlementGroup does for
    /// IsUpdateDateExpired and IdentifierEquals), and callers reach either through this interface.
    /// </summary>
    public interface IEntitlementGroup : IContextBoundData {
        DateTime LastUpdateTime { get; }
        IEnumerable<License.Entitlement> Entitlements { get; }
        LicenseType? LicenseType { get; }
        string ProductName { get; }
        string ProductType { get; }
        IList<EntitlementGroupError> ValidationErrors { get; }
        IList<string> AllowedProjects { get; }
        IList<string> WhiteListFeatures { get; }
        DateTime? SubscriptionEndDate { get; }
        DateTime? LastActivationDate { get; }

        /// <summary>
        /// A hash of the identifier, for reports that must not carry the identifier itself.
        /// </summary>
        string IdentifierHash => null;

        bool IsAssigned => LicenseType == License.Xml.Schema.LicenseType.Assigned;

        bool IsUlf => LicenseType == License.Xml.Schema.LicenseType.ULF;

        /// <summary>
        /// A null bound counts as open and both ends are inclusive. The time must be UTC.
        /// </summary>
        bool IsValidAt(DateTime utcTime) =>
            utcTime.Kind != DateTimeKind.Utc
                ? throw new ArgumentException("Time parameter must explicitly be in UTC.", nameof(utcTime))
                : (ValidFrom == null || ValidFrom <= utcTime) && (ValidTo == null || ValidTo >= utcTime);

        bool IsEndDateExpired() => ValidTo.HasValue && ValidTo.Value < DateTime.UtcNow;

        bool IsUpdateDateExpired() => UpdateDate.HasValue && UpdateDate.Value < DateTime.UtcNow;

        bool IdentifierEquals(string otherIdentifier) => string.Equals(otherIdentifier, Identifier, StringComparison.Ordinal);

        /// <summary>
        /// True when the group holds at least one of the given entitlement identifiers.
        /// </summary>
        bool IsEntContains(ISet<string> entitlementIds) =>
            entitlementIds != null && Entitlements.Any(e => entitlementIds.Contains(e.Identifier));

        EntitlementGroupStatus GetStatus()
        {
            if (ValidationErrors != null && ValidationErrors.Count > 0)
                return EntitlementGroupStatus.Invalid;
            if (ValidFrom.HasValue && ValidFrom.Value > DateTime.UtcNow)
                return EntitlementGroupStatus.NotYetValid;
            if (IsEndDateExpired() || IsUpdateDateExpired())
                return EntitlementGroupStatus.Expired;
            return EntitlementGroupStatus.Valid;
        }
    }
}
