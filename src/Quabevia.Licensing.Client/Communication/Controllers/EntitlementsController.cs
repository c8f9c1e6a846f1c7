using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Audit;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Package;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    /// <summary>
    /// Answers, for each requested entitlement id, the identifier of the entitlement group that
    /// grants it: the first active group, valid in the current context, holding it. When the pipe
    /// context enables the package access control list and the id is not a product entitlement, it
    /// is a package id: a package the initialized enforcer does not list as licensed needs no
    /// entitlement and is granted with IPackageEnforcer.PackageEntitlementsNotRequired. An id
    /// nothing grants answers null. The licences are re-read first when ForceUpdateLicense is set.
    /// Every answer is audited, and new grants go to analytics once per session.
    /// </summary>
    class EntitlementsController : Controller<EntitlementsRequest>
    {
        readonly IPipeContext m_PipeContext;
        readonly IEntitlementResolverProvider m_ResolverProvider;
        readonly ILicensingOrchestrator m_Orchestrator;
        readonly IPackageEnforcer m_PackageEnforcer;
        readonly IAuditService m_AuditService;
        readonly IContextProvider m_ContextProvider;
        readonly ILogger<EntitlementsController> m_Logger;

        public EntitlementsController(IPipeContext pipeContext, IEntitlementResolverProvider resolverProvider,
            ILicensingOrchestrator orchestrator, IPackageEnforcer packageEnforcer, IAuditService auditService,
            IContextProvider contextProvider, ILogger<EntitlementsController> logger)
        {
            m_PipeContext = pipeContext;
            m_ResolverProvider = resolverProvider;
            m_Orchestrator = orchestrator;
            m_PackageEnforcer = packageEnforcer;
            m_AuditService = auditService;
            m_ContextProvider = contextProvider;
            m_Logger = logger;
        }

        public override Response HandleRequest(EntitlementsRequest request)
        {
            if (request.ForceUpdateLicense && !m_Orchestrator.TryUpdateResolver(out var errorMessage))
            {
                m_Logger.LogError("Could not update the licenses before resolving entitlements: {Error}", errorMessage);
            }

            var resolver = m_ResolverProvider.Resolver;
            var activeGroups = resolver.GetAllActiveEntitlementGroupsValidInContext(DateTime.UtcNow).ToList();
            var entitlements = new Dictionary<string, string>();
            var auditItems = new List<AuditItem>();
            foreach (var entitlement in (request.Entitlements ?? Enumerable.Empty<string>()).Distinct())
            {
                var groupId = activeGroups.FirstOrDefault(group => group.FindEntitlements(entitlement).Any())?.Identifier;
                var isPackage = m_PipeContext.EnablePacl && !resolver.IsProductEntitlement(entitlement) && m_PackageEnforcer.IsInitialized;
                var isLicensedPackage = isPackage && m_PackageEnforcer.IsPackageLicensed(entitlement);
                if (groupId == null && isPackage && !isLicensedPackage)
                {
                    groupId = IPackageEnforcer.PackageEntitlementsNotRequired;
                }

                entitlements[entitlement] = groupId;
                auditItems.Add(new AuditItem(entitlement) { EntitlementGroupIdentifier = groupId, Result = groupId != null, IsLicensedPackage = isLicensedPackage });
                m_AuditService.AuditEntitlementRequest(m_ContextProvider, m_PipeContext, entitlement, isLicensedPackage, groupId != null, groupId);
            }

            LicensingClientAnalytics.SendNewEntitlementGrants(m_PipeContext.EntitlementGrantCache, auditItems);

            return new EntitlementsResponse
            {
                ResponseCode = 200,
                Entitlements = entitlements
            };
        }
    }
}
