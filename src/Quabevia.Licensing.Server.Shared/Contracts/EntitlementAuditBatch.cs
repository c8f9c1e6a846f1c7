namespace Quabevia.Licensing.Server.Shared.Contracts
{
    /// <summary>
    /// Data transfer object entetity representing a batch of entitlement audit for a single context
    /// </summary>
    public class EntitlementAuditBatch
    {
        /// <summary>
        /// Gets or sets the client context
        /// </summary>
        public ClientContext ContextInfo { get; set; }

        /// <summary>
        /// Gets or sets the audit collected for the given context
        /// </summary>
        public EntitlementAudit[] Audits { get; set; }
    }
}
