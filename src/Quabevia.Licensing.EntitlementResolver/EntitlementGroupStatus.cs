namespace Quabevia.Licensing.EntitlementResolver {
    /// <summary>
    /// State of an entitlement group as shown to the user (IEntitlementGroup.GetStatus).
    /// </summary>
    public enum EntitlementGroupStatus {
        Valid,
        Invalid,
        NotYetValid,
        Expired
    }
}
