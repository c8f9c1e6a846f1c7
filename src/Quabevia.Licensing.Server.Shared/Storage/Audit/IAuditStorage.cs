/*
 * Defines the audit action kinds and a read-only query interface that returns audits within a date
 * range one page at a time. The floating and borrow actions mirror LeaseType. RetrieveLeaseAudits
 * takes an optional leaseTypes filter that defaults to null, and RetrieveFloatingLeaseAudits is
 * marked obsolete in favour of it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Quabevia.Licensing.Server.Shared.Contracts;
using Quabevia.Licensing.Server.Shared.Paging;

namespace Quabevia.Licensing.Server.Shared.Storage.Audit
{
    public enum AuditActionTypes
    {
        FloatingLeaseAcquired,
        FloatingLeaseRenewed,
        FloatingLeaseRevoked,
        FloatingLeaseConverted,
        BorrowLeaseAcquired,
        BorrowLeaseRenewed,
        BorrowLeaseRevoked
    }

    public interface IReadOnlyAuditStorage
    {
        Task<PagedResult<EntitlementAudit>> RetrieveEntitlementAudits(DateTime rangeStart, DateTime rangeEnd, int pageIndex);

        [Obsolete("Please use RetrieveLeaseAudits instead")]
        Task<PagedResult<FloatingLeaseAudit>> RetrieveFloatingLeaseAudits(DateTime rangeStart, DateTime rangeEnd, int pageIndex);

        Task<PagedResult<LeaseAudit>> RetrieveLeaseAudits(DateTime rangeStart, DateTime rangeEnd, int pageIndex, IEnumerable<LeaseType> leaseTypes = null);
    }
}
