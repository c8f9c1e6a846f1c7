/*
 * Records one product-name usage by a user and machine, with the client context as text, a UTC
 * timestamp and a revocation flag.
 */
using System;

namespace Quabevia.Licensing.Server.Shared.Contracts
{
    public class ProductNameAudit
    {
        public string UserIdentifier { get; set; }

        public string HashedUserIdentifier { get; set; }

        public string MachineIdentifier { get; set; }

        public string ClientContext { get; set; }

        public DateTime AuditTimestampUtc { get; set; }

        public string ProductName { get; set; }

        public bool Revoked { get; set; }
    }
}
