/*
 * Contract for recording each entitlement request, with its context, whether it targeted a
 * licensed package, whether it was granted, and the entitlement group id.
 */
using Newtonsoft.Json;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.EntitlementContext;

namespace Quabevia.Licensing.Client.Audit
{
    public interface IAuditService
    {
        void AuditEntitlementRequest(IContextProvider context, IPipeContext pipeContext, string requestedEntitlement, bool isLicensedPackage, bool hasBeenGranted, string entitlementGroupId);
    }
}
