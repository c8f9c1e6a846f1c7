/*
 * Why an entitlement group was reported. EntitlementGroupLoadedEvent sends the member name, so
 * renaming a member changes the reported text even though its number stays the same.
 */
namespace Quabevia.Licensing.Client.Extensions
{
    public enum EntitlementGroupChangeReason
    {
        None = 0,
        EndDateModified = 1,
        ValidationErrorsModified = 2,
        ProductNameModified = 3,
        EntitlementsAdded = 4,
        EntitlementsRemoved = 5,
        EntitlementGroupAdded = 6,
        EntitlementGroupRemoved = 7,
        FirstLoad = 8,
        EntitlementGroupEndDateExpired = 9,
        EntitlementGroupUpdateDateExpired = 10,
        ProductTypeModified = 11,
    }
}
