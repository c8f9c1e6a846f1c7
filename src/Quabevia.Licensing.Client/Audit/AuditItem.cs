namespace Quabevia.Licensing.Client.Audit;

/// <summary>
/// A item to be recorded in the audit logs by IAuditService.
/// </summary>
public class AuditItem
{
    /// <param name="entitlementIdentifier">The identifier of the entitlement for which audit item was generated.</param>
    public AuditItem(string entitlementIdentifier)
    {
        // The entitlement identifier is the only value set at construction; the other properties
        // are optional setters.
        EntitlementIdentifier = entitlementIdentifier;
    }

    /// <summary>
    /// The identifier of the entitlement for which audit item was generated.
    /// </summary>
    public string EntitlementIdentifier { get; }

    /// <summary>
    /// The identifier of the entitlement group for which audit item was generated.
    /// </summary>
    public string? EntitlementGroupIdentifier { get; set; }

    /// <summary>
    /// The result of whether the request was granted or not.
    /// </summary>
    public bool Result { get; set; }

    /// <summary>
    /// Whether the request is a licensed package or not.
    /// </summary>
    public bool IsLicensedPackage { get; set; }
}
