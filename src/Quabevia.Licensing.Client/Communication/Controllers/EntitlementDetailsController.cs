/*
 * Answers an EntitlementDetailsRequest without reading anything from the request. It takes the
 * provider's group details, keeps the groups whose status is Valid, and turns each entitlement of
 * those groups into one DTO. It logs how many DTOs go to the calling session and returns them with
 * code 200.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    /// <summary>
    /// Lists the entitlements of the valid entitlement groups the resolver holds (those
    /// --showEntitlements prints), each with its group.
    /// </summary>
    class EntitlementDetailsController : Controller<EntitlementDetailsRequest>
    {
        private readonly IPipeContext m_PipeContext;
        private readonly IEntitlementResolverProvider m_ResolverProvider;
        private readonly ILogger<EntitlementDetailsController> m_Logger;

        public EntitlementDetailsController(IPipeContext pipeContext, IEntitlementResolverProvider resolverProvider, ILogger<EntitlementDetailsController> logger)
        {
            m_PipeContext = pipeContext;
            m_ResolverProvider = resolverProvider;
            m_Logger = logger;
        }

        public override Response HandleRequest(EntitlementDetailsRequest request)
        {
            // A group with three entitlements gives three rows that share its EntitlementGroupId,
            // and an entitlement without CustomData gets null instead of XML text. No groups, or
            // only invalid ones, give an empty list that is still answered with 200.
            var details = m_ResolverProvider.GetAllEntitlementGroupsDetails()
                .Where(group => group.GetStatus() == EntitlementGroupStatus.Valid)
                .SelectMany(group => group.Entitlements.Select(entitlement => new EntitlementDetailsResponse.EntitlementDetailIpcDto
                {
                    EntitlementId = entitlement.Identifier,
                    Count = entitlement.Count,
                    CustomData = entitlement.CustomData?.OuterXml,
                    EntitlementGroupId = group.Identifier,
                }))
                .ToList();
            // The list is built with ToList first, so Count is a real count and the query is not
            // run a second time.
            m_Logger.LogInformation("Sending {Count} entitlement details to session {SessionId}", details.Count, m_PipeContext.SessionId);

            return new EntitlementDetailsResponse
            {
                ResponseCode = 200,
                ResponseStatus = "Success",
                EntitlementDetails = details,
            };
        }
    }
}
