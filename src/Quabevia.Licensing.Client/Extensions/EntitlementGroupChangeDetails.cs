/*
 * Carries one change event for entitlement groups, made of a reason and the groups it concerns,
 * and folds that detailed reason into a coarser change type. Both values are fixed at construction
 * and exposed read-only. The change type is not stored: it is computed from ChangeReason each time
 * ChangeType is read.
 */
using System;
using System.Collections.Generic;
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.Client.Extensions
{
    public class EntitlementGroupChangeDetails
    {
        /// <summary>
        /// Both arguments are optional, so a bare new instance has reason None and a null group
        /// collection, and readers of EntitlementGroups must allow for null.
        /// </summary>
        public EntitlementGroupChangeDetails(
            EntitlementGroupChangeReason changeReason = EntitlementGroupChangeReason.None,
            IEnumerable<IEntitlementGroup> entitlementGroups = null
        )
        {
            ChangeReason = changeReason;
            EntitlementGroups = entitlementGroups;
        }

        public EntitlementGroupChangeReason ChangeReason { get; }
        public IEnumerable<IEntitlementGroup> EntitlementGroups { get; }

        /// <summary>
        /// Maps each reason to Added, Removed, Modified or None. Expiry of the end date or the
        /// update date counts as Removed, and FirstLoad counts as Modified; for example,
        /// EntitlementGroupEndDateExpired yields Removed. Any reason value not listed here, such as
        /// a new enum member or a cast integer, throws ArgumentOutOfRangeException when this
        /// property is read, so each new reason needs its own case.
        /// </summary>
        public EntitlementGroupChangeType ChangeType =>
            ChangeReason switch
            {
                EntitlementGroupChangeReason.None => EntitlementGroupChangeType.None,
                EntitlementGroupChangeReason.EndDateModified => EntitlementGroupChangeType.Modified,
                EntitlementGroupChangeReason.ValidationErrorsModified => EntitlementGroupChangeType.Modified,
                EntitlementGroupChangeReason.ProductNameModified => EntitlementGroupChangeType.Modified,
                EntitlementGroupChangeReason.EntitlementsAdded => EntitlementGroupChangeType.Modified,
                EntitlementGroupChangeReason.EntitlementsRemoved => EntitlementGroupChangeType.Modified,
                EntitlementGroupChangeReason.EntitlementGroupAdded => EntitlementGroupChangeType.Added,
                EntitlementGroupChangeReason.EntitlementGroupRemoved => EntitlementGroupChangeType.Removed,
                EntitlementGroupChangeReason.EntitlementGroupEndDateExpired => EntitlementGroupChangeType.Removed,
                EntitlementGroupChangeReason.EntitlementGroupUpdateDateExpired => EntitlementGroupChangeType.Removed,
                EntitlementGroupChangeReason.FirstLoad => EntitlementGroupChangeType.Modified,
                EntitlementGroupChangeReason.ProductTypeModified => EntitlementGroupChangeType.Modified,
                
                _ => throw new ArgumentOutOfRangeException()
            };
    }
}
