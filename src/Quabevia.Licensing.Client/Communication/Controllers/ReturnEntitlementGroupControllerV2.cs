/*
 * Handles the V2 request to return entitlement groups and reports each group's outcome as a
 * SubStatus with its own status code. The flow matches the older controller: a blocking call to
 * the return service, then a 207 response with an authorization check from the resolver path. An
 * unsuccessful aggregate result replaces only the status text.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
namespace Quabevia.Licensing.Client.Communication.Controllers;

internal class ReturnEntitlementGroupControllerV2 : Controller<ReturnEntitlementGroupRequestV2>
{
    private IReturnEntitlementGroupService m_ReturnEntitlementGroupService;
    private readonly ILogger<ReturnEntitlementGroupControllerV2> m_Logger;
    private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;

    public ReturnEntitlementGroupControllerV2(IReturnEntitlementGroupService returnEntitlementGroupService, ILogger<ReturnEntitlementGroupControllerV2> logger, IEntitlementResolverProvider entitlementResolverProvider)
    {
        m_ReturnEntitlementGroupService = returnEntitlementGroupService;
        m_Logger = logger;
        m_EntitlementResolverProvider = entitlementResolverProvider;
    }

    public override Response HandleRequest(ReturnEntitlementGroupRequestV2 request)
    {
        // The ids are materialized into a list before the asynchronous return is blocked on.
        var aggregateResult = m_ReturnEntitlementGroupService.ReturnEntitlementGroups(request.EntitlementGroupIds.ToList()).ConfigureAwait(false).GetAwaiter().GetResult();

        // 207 Multi-Status is always returned; success or failure per group lives in Results.
        var response = new ReturnEntitlementGroupResponseV2()
        {
            ResponseCode = 207,
            ResponseStatus = "Success",
            Results = FromResultWithCode(aggregateResult.ResultsWithCode).ToList(),
            AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList())
        };

        // On aggregate failure the error is logged and becomes the status text, while Results
        // still holds every group's entry.
        if (aggregateResult != null && !aggregateResult.Success)
        {
            m_Logger.LogError(aggregateResult.Error);
            response.ResponseStatus = aggregateResult.Error;
        }

        return response;
    }

    /// <summary>
    /// Each ResultWithCode maps to one SubStatus: Value becomes Id, Code becomes StatusCode and
    /// Error becomes Message. For example, Value "g1", Code 404 and Error "not found" give Id "g1",
    /// StatusCode 404 and Message "not found". Select is lazy, so the caller's ToList produces the
    /// final list.
    /// </summary>
    private static IEnumerable<SubStatus> FromResultWithCode(IEnumerable<ResultWithCode<string>> returns)
    {
        return returns.Select(x => new SubStatus
        {
            Message = x.Error,
            StatusCode = x.Code,
            Id = x.Value
        });
    }
}
