/*
 * Shared do-nothing IAuditService: the private constructor limits it to the single Instance, and
 * every audit call is discarded.
 */
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Client.Communication;

namespace Quabevia.Licensing.Client.Audit
{
    public class NoopAuditService : IAuditService
    {
        public static NoopAuditService Instance { get; } = new NoopAuditService();

        private NoopAuditService() { }
        public void AuditEntitlementRequest(IContextProvider context, IPipeContext pipeContext, string requestedEntitlement, bool isLicensedPackage, bool hasBeenGranted, string entitlementGroupId)
        {
        }
    }
}
