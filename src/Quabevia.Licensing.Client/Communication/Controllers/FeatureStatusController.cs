using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    /// <summary>
    /// Whether a feature of the licensing server can be used, in the response code: for Borrow,
    /// 200 when the floating server supports it, else 404 (not supported, or floating licensing
    /// not enabled), 403 (not allowed), 412 (server not healthy) or 500 (the check failed); an
    /// unknown feature gets 400.
    /// </summary>
    class FeatureStatusController : Controller<FeatureStatusRequest>
    {
        readonly ILicensingOrchestrator m_Orchestrator;
        readonly IFloatingLicensingService m_FloatingLicensingService;

        public FeatureStatusController(ILicensingOrchestrator orchestrator, IFloatingLicensingService floatingLicensingService)
        {
            m_Orchestrator = orchestrator;
            m_FloatingLicensingService = floatingLicensingService;
        }

        public override Response HandleRequest(FeatureStatusRequest request)
        {
            if (!System.Enum.TryParse<Feature>(request.Feature, out var feature) || feature != Feature.Borrow)
            {
                return new FeatureStatusResponse { ResponseCode = 400, ResponseStatus = $"Unknown feature: {request.Feature}" };
            }

            if (!m_Orchestrator.IsFloatingLicensingEnabled)
            {
                return new FeatureStatusResponse { ResponseCode = 404, ResponseStatus = "Floating licensing is not enabled" };
            }

            // This service instance is not the orchestrator's, so it gets its base address here.
            if (!m_FloatingLicensingService.TryInitialize(out var errorMessage))
            {
                return new FeatureStatusResponse { ResponseCode = 500, ResponseStatus = errorMessage };
            }

            var supported = m_FloatingLicensingService.IsBorrowSupported().ConfigureAwait(false).GetAwaiter().GetResult();
            return new FeatureStatusResponse
            {
                ResponseCode = LicensingOrchestrator.GetBorrowSupportCode(supported),
                ResponseStatus = supported.Success ? "License borrow is supported." : supported.Error
            };
        }
    }
}
