/*
 * Holds one entitlement group read from a license: its validity dates, entitlements, required
 * context, product data, and project and feature lists. It also carries a ValidationErrors list
 * that starts empty and gets an entry when the resolver sets the group aside. Equality is by
 * content, which is how the resolver tells identical duplicate groups apart from conflicting ones.
 * IsValidAt checks a UTC instant against the group's date bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.License
{
    public class QuabeviaLicenseEntitlementGroup : IEntitlementGroup, IContextBoundData
    {
        public string Path { get; }
        public DateTime LastUpdateTime { get; }
        public DateTime? ValidFrom { get; }
        public DateTime? UpdateDate { get; }
        public DateTime? ValidTo { get; }
        public DateTime? SubscriptionEndDate { get; }
        public DateTime? LastActivationDate { get; }
        public string Identifier { get; }

        /// <summary>
        /// Lowercase hex SHA-1 of the UTF-8 identifier, so it is always 40 characters long.
        /// </summary>
        public string IdentifierHash { get; }
        public IEnumerable<Entitlement> Entitlements { get; }
        public IEnumerable<KeyValuePair<string, string>> RequiredContext { get; }
        public string LeaseToken { get; }
        public LicenseType? LicenseType { get; internal set; }
        public string ProductName { get; internal set; }
        public string ProductType { get; internal set; }
        public string FinalizeController { get; internal set; }
        public IList<EntitlementGroupError> ValidationErrors { get; }
        public IList<string> AllowedProjects { get; }
        public IList<string> WhiteListFeatures { get; }

        public QuabeviaLicenseEntitlementGroup(string path, DateTime lastUpdateTime, string groupId, DateTime? validFrom, DateTime? validTo, DateTime? updateDate, DateTime? lastActivationDate,
            IEnumerable<Entitlement> entitlements, IEnumerable<KeyValuePair<string, string>> requiredContext, LicenseType? licenseType, string productName, string productType,
            string leaseToken, IList<string> allowedProjects, IList<string> whitelistFeatures)
        {
            // The SHA1 instance is only needed to compute IdentifierHash and is disposed before
            // the constructor returns.
            using (var sha1Hash = SHA1.Create())
            {
                // Each hash byte becomes two lowercase hex digits, e.g. byte 0x0A gives "0a". A
                // null groupId makes Encoding.GetBytes throw, so a group cannot be built without
                // an identifier.
                IdentifierHash = string.Join("", sha1Hash.ComputeHash(Encoding.UTF8.GetBytes(groupId)).Select(b => b.ToString("x2")).ToArray());
                Path = path;
                LastUpdateTime = lastUpdateTime;
                Identifier = groupId;
                ValidFrom = validFrom;
                ValidTo = validTo;
                // SubscriptionEndDate has no parameter of its own and always equals validTo.
                SubscriptionEndDate = validTo;
                UpdateDate = updateDate;
                Entitlements = entitlements;
                RequiredContext = requiredContext;
                LeaseToken = leaseToken;
                LicenseType = licenseType;
                ProductName = productName;
                ProductType = productType;
                // FinalizeController starts empty, and only code in this assembly can set it
                // later.
                FinalizeController = string.Empty;
                ValidationErrors = new List<EntitlementGroupError>();
                // A missing activation date is stored as DateTime.MinValue, so LastActivationDate
                // is never null for groups built here.
                LastActivationDate = (lastActivationDate == null) ? DateTime.MinValue : lastActivationDate;
                AllowedProjects = allowedProjects;
                WhiteListFeatures = whitelistFeatures;
            }
        }

        /// <summary>
        /// Compares content field by field and returns false at the first difference. Path,
        /// LastUpdateTime, UpdateDate, LastActivationDate and LeaseToken are not compared, so
        /// groups read from different files can still be equal.
        /// </summary>
        public bool Equals(QuabeviaLicenseEntitlementGroup other)
        {
            if (other == null)
                return false;
            if (ValidFrom != other.ValidFrom)
                return false;

            if (ValidTo != other.ValidTo)
                return false;

            if (SubscriptionEndDate != other.SubscriptionEndDate)
                return false;

            if (!StringEquals(Identifier, other.Identifier))
                return false;

            // Entitlements are sorted by Identifier first, so their order in the license does not
            // matter. The pairs are then compared with Entitlement's own equality.
            if (!Entitlements.OrderBy(e => e.Identifier).SequenceEqual(other.Entitlements.OrderBy(e => e.Identifier)))
                return false;

            // ToDictionary throws if a context key appears twice in either group.
            var firstContextDic = RequiredContext.ToDictionary(pair => pair.Key, pair => pair.Value);
            var secondContextDic = other.RequiredContext.ToDictionary(pair => pair.Key, pair => pair.Value);

            // Project and feature lists are compared as sets, ignoring order and repeats, e.g.
            // ["a","b"] equals ["b","a","a"].
            if (AllowedProjects.Any(project => !other.AllowedProjects.Contains(project)) || other.AllowedProjects.Any(project => !AllowedProjects.Contains(project)))
                return false;

            if (WhiteListFeatures.Any(feature => !other.WhiteListFeatures.Contains(feature)) || other.WhiteListFeatures.Any(feature => !WhiteListFeatures.Contains(feature)))
                return false;

            if (firstContextDic.Count != secondContextDic.Count)
                return false;

            // With equal counts, no key missing from the other dictionary means both have the same
            // key set. That guarantees the indexer in the next check finds every key.
            if (firstContextDic.Keys.Except(secondContextDic.Keys).Any())
                return false;

            if (firstContextDic.Any<KeyValuePair<string, string>>(pair => !StringEquals(pair.Value, secondContextDic[pair.Key])))
                return false;

            if (LicenseType != other.LicenseType)
                return false;

            if (!StringEquals(ProductName, other.ProductName))
                return false;

            if (!StringEquals(ProductType, other.ProductType))
                return false;

            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as QuabeviaLicenseEntitlementGroup);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ValidFrom, ValidTo, Identifier, Entitlements, RequiredContext);
        }

        public override string ToString()
        {
            return Identifier;
        }

        private static bool StringEquals(string first, string second)
        {
            // Uses an ordinal, case-sensitive comparison. Two nulls are equal, but null never
            // equals a non-null string.
            return first == null && second == null || first != null && first.Equals(second, StringComparison.Ordinal);
        }

        /// <summary>
        /// Throws for Local or Unspecified times. A null bound is open; otherwise the instant must
        /// be at or after ValidFrom and at or before both UpdateDate and ValidTo. For example, with
        /// ValidTo at noon, noon passes and one tick later fails.
        /// </summary>
        public bool IsValidAt(DateTime utcTime) =>
            utcTime.Kind != DateTimeKind.Utc
                ? throw new ArgumentException("Time parameter must explicitly be in UTC.", nameof(utcTime))
                : (ValidFrom == null || ValidFrom <= utcTime) && (UpdateDate == null || UpdateDate >= utcTime) && (ValidTo == null || ValidTo >= utcTime);
    }
}
