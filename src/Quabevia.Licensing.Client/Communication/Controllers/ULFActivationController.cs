/*
 * Handles a ULF activation request by activating the request's serial through the Genesis
 * licensing service and then refreshing the entitlement resolver. The caller's thread is blocked
 * until activation finishes. On success the reply carries the service's code and value plus an
 * authorization check built from the resolver's path. If activation fails, the reply carries the
 * service's code and error. If activation succeeds but the resolver refresh fails, the reply is a
 * 500 with no authorization check.
 */
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Server.Shared;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.Analytics;
using Quabevia.Licensing.Ipc;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    internal class ULFActivationController : Controller<ULFActivationRequest>
    {
        private readonly ILogger<ULFActivationController> m_Logger;
        private readonly IGenesisLicensingService m_GenesisLicensingService;
        private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;

        public ULFActivationController(
            ILogger<ULFActivationController> logger,
            IGenesisLicensingService genesisLicensingService,
            IEntitlementResolverProvider entitlementResolverProvider)
        {
            m_GenesisLicensingService = genesisLicensingService;
            m_EntitlementResolverProvider = entitlementResolverProvider;
            m_Logger = logger;
        }

        public override Response HandleRequest(ULFActivationRequest request)
        {
            // HandleRequest is synchronous, so the async activation is waited on with GetResult.
            // The version passed is the service's fallback constant, not a value from the request.
            var activationResult = m_GenesisLicensingService.ActivateUlfLicense(request.Serial, IGenesisLicensingService.QuabeviaVersionFallback, request.ForceUpdateLicense)
                .ConfigureAwait(false).GetAwaiter().GetResult();
            
            if (activationResult.Success)
            {
                // The resolver is refreshed only after a successful activation, so that the
                // authorization check below reads the updated resolver.
                var entitlementProviderResult = m_EntitlementResolverProvider.UpdateResolver();

                if (!entitlementProviderResult.Success)
                {
                    var errorMessage = "Activation was successful, but could not update licensing resolver. Details: " + entitlementProviderResult.Error;
                    m_Logger.LogError(errorMessage);
                    // The 500 replaces the activation's own code. The activation itself has
                    // already happened and stays in place.
                    return new ULFActivationResponse { ResponseCode = 500, ResponseStatus = errorMessage };
                }
                
                // The null-conditional chain hands a null list to the check when the resolver or
                // its path is null.
                return new ULFActivationResponse { ResponseCode = activationResult.Code, ResponseStatus = activationResult.Value, AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList()) };
            }
            // On failure the status text is the result's Error rather than its Value.
            return new ULFActivationResponse { ResponseCode = activationResult.Code, ResponseStatus = activationResult.Error };
        }
    }
}
