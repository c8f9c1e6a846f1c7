/*
 * Fans each audited entitlement request out to every wrapped audit service, in the order given to
 * the constructor. A service that throws is logged as an error and skipped, so the remaining
 * services still run and the caller never sees the exception. With no services the call does
 * nothing.
 */
using Microsoft.Extensions.Logging;
using System;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Client.Communication;

namespace Quabevia.Licensing.Client.Audit
{
    public class CompositeAuditService : IAuditService
    {
        readonly IAuditService[] m_Services;
        readonly ILogger<CompositeAuditService> m_Logger;

        public CompositeAuditService(ILogger<CompositeAuditService> logger, params IAuditService[] services)
        {
            m_Services = services;
            m_Logger = logger;
        }

        public void AuditEntitlementRequest(IContextProvider context, IPipeContext pipeContext, string requestedEntitlement, bool isLicensedPackage, bool hasBeenGranted, string entitlementGroupId)
        {
            foreach (var service in m_Services)
            {
                try
                {
                    service.AuditEntitlementRequest(context, pipeContext, requestedEntitlement, isLicensedPackage, hasBeenGranted, entitlementGroupId);
                }
                catch (Exception e)
                {
                    m_Logger.LogError(e, "Exception caught while auditing entitlement");
                }
            }
        }
    }
}
