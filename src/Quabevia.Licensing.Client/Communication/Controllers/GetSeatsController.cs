/*
 * Asks the cloud seats service for the requested org's seats and blocks until it answers; a
 * failure's code and error are passed straight back. On success it puts the resolver's group ids
 * into a set, flags each returned seat in place, and returns the seats with the service's code.
 */
using System.Linq;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    /// <summary>
    /// Lists the user's seats from the cloud, each marked as activated on this machine when its
    /// SeatId is one of the resolver's entitlement group ids (as --show-seats marks them).
    /// </summary>
    class GetSeatsController : Controller<GetSeatsRequest>
    {
        private readonly IGenesisLicensingService m_GenesisLicensingService;
        private readonly IEntitlementResolverProvider m_ResolverProvider;

        public GetSeatsController(IGenesisLicensingService genesisLicensingService, IEntitlementResolverProvider resolverProvider)
        {
            m_GenesisLicensingService = genesisLicensingService;
            m_ResolverProvider = resolverProvider;
        }

        public override Response HandleRequest(GetSeatsRequest request)
        {
            // The pipe handler thread waits on the async call; ConfigureAwait(false) stops the
            // continuation from going back to a captured context.
            var result = m_GenesisLicensingService.GetSeats(new Genesis.Models.GetSeatsRequest { orgId = request.orgId })
                .ConfigureAwait(false).GetAwaiter().GetResult();

            if (!result.Success)
                return new GetSeatsResponse { ResponseCode = result.Code, ResponseStatus = result.Error };

            // A HashSet gives each seat a constant-time lookup, and matching compares SeatId and
            // group id as exact ordinal strings.
            var entitlementGroupsIds = m_ResolverProvider.Resolver.GetAllEntitlementGroupIds().ToHashSet();
            foreach (var seat in result.Value.Seats)
                seat.IsActivatedOnThisMachine = entitlementGroupsIds.Contains(seat.SeatId);

            return new GetSeatsResponse { ResponseCode = result.Code, ResponseStatus = "Success", Seats = result.Value.Seats };
        }
    }
}
