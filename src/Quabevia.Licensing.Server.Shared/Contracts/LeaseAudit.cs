/*
 * Records one lease event for a user and machine: the AuditActionTypes action, lease id and token,
 * client context as text, and UTC time.
 */
using System;

using Quabevia.Licensing.Server.Shared.Storage.Audit;

namespace Quabevia.Licensing.Server.Shared.Contracts
{
    public class LeaseAudit
    {
        public string UserIdentifier { get; set; }

        public string HashedUserIdentifier { get; set; }

        public string MachineIdentifier { get; set; }

        public int FloatingLeaseId { get; set; }

        public AuditActionTypes AuditActionType { get; set; }

        public string ClientContext { get; set; }

        public string AdditionalInformations { get; set; }

        public DateTime TimestampUtc { get; set; }

        public string Token { get; set; }
    }
}
