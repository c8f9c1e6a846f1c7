/*
 * Compares the current entitlement groups with the previous ones and reports what changed, grouped
 * by reason. Groups are matched by ordinal identifier: valid groups missing from one side count as
 * added or removed, invalid groups missing from one side count as validation-error changes, and
 * the rest are paired by identifier and compared field by field. With no previous set, the whole
 * current set is reported as a first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;

namespace Quabevia.Licensing.Client.Extensions
{
    public static class EntitlementGroupExtensions
    {
        /// <summary>
        /// Entries come out as removed, added, unpaired invalid groups, then one entry per reason
        /// found among paired groups, so ValidationErrorsModified can appear twice.
        /// </summary>
        public static IEnumerable<EntitlementGroupChangeDetails> Diff(this IEnumerable<IEntitlementGroup> currentEntitlementGroups, IEnumerable<IEntitlementGroup> previousEntitlementGroups)
        {
            var entitlementGroupChangeDetails = new List<EntitlementGroupChangeDetails>();

            if (previousEntitlementGroups == null)
            {
                // A null previous set yields one FirstLoad entry and skips every other comparison,
                // even for current groups with validation errors.
                entitlementGroupChangeDetails.Add(new EntitlementGroupChangeDetails(EntitlementGroupChangeReason.FirstLoad, currentEntitlementGroups));
                return entitlementGroupChangeDetails;
            }

            // A group is valid when ValidationErrors is null or empty.
            IEnumerable<IEntitlementGroup> validEntitlementGroups = currentEntitlementGroups.Where(eg => eg.ValidationErrors?.Any() != true);
            IEnumerable<IEntitlementGroup> previousValidEntitlementGroups = previousEntitlementGroups.Where(eg => eg.ValidationErrors?.Any() != true);

            IEnumerable<IEntitlementGroup> invalidEntitlementGroups = currentEntitlementGroups.Where(eg => eg.ValidationErrors?.Any() == true);
            IEnumerable<IEntitlementGroup> previousInvalidEntitlementGroups = previousEntitlementGroups.Where(eg => eg.ValidationErrors?.Any() == true);

            // Removals are matched against all current groups, so a valid group that turns invalid
            // under the same identifier is paired below, not reported removed.
            IEnumerable<IEntitlementGroup> removedEntitlementGroups = previousValidEntitlementGroups.Where(prev => !currentEntitlementGroups.Any(curr => curr.Identifier.Equals(prev.Identifier, StringComparison.Ordinal)));

            if (removedEntitlementGroups.Any())
            {
                entitlementGroupChangeDetails.Add(new EntitlementGroupChangeDetails(EntitlementGroupChangeReason.EntitlementGroupRemoved, removedEntitlementGroups));
            }

            IEnumerable<IEntitlementGroup> addedEntitlementGroups = validEntitlementGroups.Where(curr => !previousEntitlementGroups.Any(prev => prev.Identifier.Equals(curr.Identifier, StringComparison.Ordinal)));

            if (addedEntitlementGroups.Any())
            {
                entitlementGroupChangeDetails.Add(new EntitlementGroupChangeDetails(EntitlementGroupChangeReason.EntitlementGroupAdded, addedEntitlementGroups));
            }

            var unpairedInvalidEntitlementGroups = new List<IEntitlementGroup>();

            // Example: previous {A valid, B invalid} and current {A valid, C valid} gives C as
            // added and B as unpaired, leaving only A on each side to pair.
            unpairedInvalidEntitlementGroups.AddRange(previousInvalidEntitlementGroups.Where(prev => !currentEntitlementGroups.Any(curr => curr.Identifier.Equals(prev.Identifier, StringComparison.Ordinal))));
            unpairedInvalidEntitlementGroups.AddRange(invalidEntitlementGroups.Where(curr => !previousEntitlementGroups.Any(prev => prev.Identifier.Equals(curr.Identifier, StringComparison.Ordinal))));

            if (unpairedInvalidEntitlementGroups.Any())
            {
                entitlementGroupChangeDetails.Add(new EntitlementGroupChangeDetails(EntitlementGroupChangeReason.ValidationErrorsModified, unpairedInvalidEntitlementGroups));
            }

            // Both sides are sorted by identifier and zipped by position; the exclusions above
            // leave only identifiers present on both sides, so with unique identifiers each pair
            // shares one identifier.
            var previousCurrentPairs = previousEntitlementGroups.Except(removedEntitlementGroups).Except(unpairedInvalidEntitlementGroups).OrderBy(x => x.Identifier).Zip(
                currentEntitlementGroups.Except(addedEntitlementGroups).Except(unpairedInvalidEntitlementGroups).OrderBy(x => x.Identifier));

            var groupUpdatesDictionary = new Dictionary<EntitlementGroupChangeReason, IList<IEntitlementGroup>>();

            void AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason key, IEntitlementGroup value)
            {
                if (!groupUpdatesDictionary.ContainsKey(key))
                {
                    groupUpdatesDictionary.Add(key, new List<IEntitlementGroup> { value });
                    return;
                }

                groupUpdatesDictionary[key].Add(value);
            }

            foreach ((IEntitlementGroup prev, IEntitlementGroup curr) in previousCurrentPairs)
            {
                // Both directions are checked, so one pair can fall under EntitlementsAdded and
                // EntitlementsRemoved at once; each reason records the current group.
                if (curr.Entitlements.Any(currentEntitlement => !prev.Entitlements.Contains(currentEntitlement)))
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.EntitlementsAdded, curr);
                }

                if (prev.Entitlements.Any(prevEntitlement => !curr.Entitlements.Contains(prevEntitlement)))
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.EntitlementsRemoved, curr);
                }

                // A null ValidTo compares as DateTime.MinValue, so null on both sides is
                // unchanged; product name and type treat null as empty the same way.
                if (!(curr.ValidTo ?? DateTime.MinValue).Equals(prev.ValidTo ?? DateTime.MinValue))
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.EndDateModified, curr);
                }

                if (!(curr.ProductName ?? string.Empty).Equals(prev.ProductName ?? string.Empty, StringComparison.Ordinal))
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.ProductNameModified, curr);
                }

                if (!(curr.ProductType ?? string.Empty).Equals(prev.ProductType ?? string.Empty, StringComparison.Ordinal))
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.ProductTypeModified, curr);
                }

                // End-date expiry wins over update-date expiry, and neither is reported when the
                // previous group already had validation errors.
                if (curr.IsEndDateExpired() && prev.ValidationErrors?.Any() != true)
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.EntitlementGroupEndDateExpired, curr);
                }
                else if (curr.IsUpdateDateExpired() && prev.ValidationErrors?.Any() != true)
                {
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.EntitlementGroupUpdateDateExpired, curr);
                }

                // A null ValidationErrors on either side counts as an empty list.
                if (!(curr.ValidationErrors ?? Array.Empty<EntitlementGroupError>()).SequenceEqual(prev.ValidationErrors ?? Array.Empty<EntitlementGroupError>()))
                {
                    // SequenceEqual is order-sensitive, so the same errors in a different order
                    // count as modified.
                    AddOrUpdateGroupToDictionary(EntitlementGroupChangeReason.ValidationErrorsModified, curr);
                }
            }

            // Each reason becomes one entry holding every paired group flagged for it.
            entitlementGroupChangeDetails.AddRange(groupUpdatesDictionary.Select(keyValue => new EntitlementGroupChangeDetails(keyValue.Key, keyValue.Value)));

            return entitlementGroupChangeDetails;
        }
    }
}
