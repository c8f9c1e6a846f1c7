/*
 * Kind of change to an entitlement group, with None as the zero default.
 */
namespace Quabevia.Licensing.Client.Extensions
{
    public enum EntitlementGroupChangeType
    {
        None = 0,
        Added = 1,
        Removed = 2,
        Modified = 3,
    }
}
