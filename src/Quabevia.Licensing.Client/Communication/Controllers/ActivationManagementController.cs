/*
 * Translates an IPC activation-management message into the Genesis model, sends it to the
 * licensing service, then refreshes the entitlement license file and resolver. Each seat selection
 * comes from an optional block: a missing block means no seats, All means every seat, and
 * otherwise the listed ids are used. Service results are copied into IPC result objects. The reply
 * also carries an authorization check over the resolver's license file paths.
 */
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;
using ActivationManagementRequest = Quabevia.Licensing.Ipc.Messages.ActivationManagementRequest;
using ActivationManagementResponse = Quabevia.Licensing.Ipc.Messages.ActivationManagementResponse;
using SeatManagementResult = Quabevia.Licensing.Ipc.Messages.SeatManagementResult;
using SeatSelection = Quabevia.Licensing.Genesis.Models.SeatSelection;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    class ActivationManagementController : Controller<ActivationManagementRequest>
    {
        private readonly IGenesisLicensingService m_GenesisLicensingService;
        private readonly IEntitlementResolverProvider m_ResolverProvider;
        public ActivationManagementController(IGenesisLicensingService genesisLicensingService, IEntitlementResolverProvider resolverProvider)
        {
            m_GenesisLicensingService = genesisLicensingService;
            m_ResolverProvider = resolverProvider;
        }

        public override Response HandleRequest(ActivationManagementRequest request)
        {
            // A null Activate block yields an empty selection, not all seats, and a null Ids list
            // is passed on as null.
            var activateRequest = request.Activate is null
                ? SeatSelection.FromSeats()
                : request.Activate.All
                    ? SeatSelection.AllSeats()
                    : SeatSelection.FromSeats(request.Activate.Ids?.ToArray());

            var deactivateRequest = request.Deactivate is null
                ? SeatSelection.FromSeats()
                : request.Deactivate.All
                    ? SeatSelection.AllSeats()
                    : SeatSelection.FromSeats(request.Deactivate.Ids?.ToArray());

            var updateRequest = new Quabevia.Licensing.Genesis.Models.ActivationManagementRequest
            {
                Activate = activateRequest,
                Deactivate = deactivateRequest,
            };

            // Blocks on the async call, so the handling thread waits for the service before
            // building results.
            var response = m_GenesisLicensingService.UpdateActivations(updateRequest).ConfigureAwait(false).GetAwaiter().GetResult();

            // On failure the results list is empty and the service error becomes the status text.
            var results = response.Success
                ? response.Value.Results.Select(seatManagementResult => new SeatManagementResult
                {
                    Message = seatManagementResult.Message,
                    SeatId = seatManagementResult.SeatId,
                    StatusCode = seatManagementResult.StatusCode,
                }).ToList()
                : new List<SeatManagementResult>();

            // Runs whether or not the activation update succeeded, so the local license file is
            // refreshed even after a failed call.
            UpdateEntitlementLicenseFile(request.ForceUpdateLicense);

            return new ActivationManagementResponse
            {
                Results = results,
                ResponseStatus = response.Success ? "Successfully processed activation management call" : response.Error,
                ResponseCode = response.Code,
                AuthorizationCheck = MessageAuthorizationCheck(request, m_ResolverProvider?.Resolver?.GetPath()?.ToList()),
            };
        }

        /// <summary>
        /// Refreshes the license file synchronously. The resolver is rebuilt on success or when the
        /// service reports code 404005, and any other failure leaves the current resolver in place.
        /// </summary>
        void UpdateEntitlementLicenseFile(bool customizeHeader)
        {
            var result = m_GenesisLicensingService.UpdateEntitlementLicenseFile(customizeHeader).ConfigureAwait(false).GetAwaiter().GetResult();

            if (result.Success || result.Code == 404005)
            {
                m_ResolverProvider.UpdateResolver();
            }
        }
    }
}
