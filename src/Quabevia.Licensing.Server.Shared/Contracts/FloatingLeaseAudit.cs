/*
 * Obsolete lease audit record; LeaseAudit has the same properties plus Token, and the Obsolete
 * attribute makes the compiler warn wherever this type is used. ClientContext here is text, not
 * the ClientContext class.
 */
using System;

using Quabevia.Licensing.Server.Shared.Storage.Audit;

namespace Quabevia.Licensing.Server.Shared.Contracts
{
    [Obsolete("Please use LeaseAudit instead as it replaces this object.")]
    public class FloatingLeaseAudit
    {
        public string UserIdentifier { get; set; }

        public string HashedUserIdentifier { get; set; }

        public string MachineIdentifier { get; set; }

        public int FloatingLeaseId { get; set; }

        public AuditActionTypes AuditActionType { get; set; }

        public string ClientContext { get; set; }

        public string AdditionalInformations { get; set; }

        public DateTime TimestampUtc { get; set; }
    }
}
