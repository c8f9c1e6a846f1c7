/*
 * Records one entitlement check: its UTC time, the client's user agent, session, context and
 * protocol version, the entitlement and its group, and whether it was granted.
 */
using System;

namespace Quabevia.Licensing.Server.Shared.Contracts
{
    /// <summary>
    /// Data transfer object entetity representing an entitlement audit.
    /// </summary>
    public class EntitlementAudit
    {
        public DateTime AuditTimestampUtc { get; set; }

        public string UserAgent { get; set; }

        public string SessionId { get; set; }

        public string ContextId { get; set; }

        public string ProtocolVersion { get; set; }

        public string Entitlement { get; set; }

        public bool HasBeenGranted { get; set; }

        public string EntitlementGroupId { get; set; }
    }
}
