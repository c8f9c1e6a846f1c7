/*
 * Handles the older request to return a set of entitlement groups through the return service. It
 * blocks on the service call and builds a 207 Multi-Status response with one IPC result per group
 * plus an authorization check from the resolver path. If the aggregate result is unsuccessful, its
 * error replaces the status text while the code stays 207.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
namespace Quabevia.Licensing.Client.Communication.Controllers;

internal class ReturnEntitlementGroupController : Controller<ReturnEntitlementGroupRequest>
{
    private IReturnEntitlementGroupService m_ReturnEntitlementGroupService;
    private readonly ILogger<ReturnEntitlementGroupController> m_Logger;
    private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;

    public ReturnEntitlementGroupController(IReturnEntitlementGroupService returnEntitlementGroupService, ILogger<ReturnEntitlementGroupController> logger,IEntitlementResolverProvider entitlementResolverProvider)
    {
        m_ReturnEntitlementGroupService = returnEntitlementGroupService;
        m_Logger = logger;
        m_EntitlementResolverProvider = entitlementResolverProvider;
    }

    /// <summary>
    /// Callers are pointed to the V2 controller, which reports per-group outcomes as SubStatus
    /// entries.
    /// </summary>
    [Obsolete("This method is obsolete. Call HandleRequest in "+nameof(ReturnEntitlementGroupControllerV2)+" instead.")]
    public override Response HandleRequest(ReturnEntitlementGroupRequest request)
    {
        // Group ids are copied to a list, and the asynchronous return is awaited synchronously.
        var aggregateResult = m_ReturnEntitlementGroupService.ReturnEntitlementGroups(request.EntitlementGroupIds.ToList()).ConfigureAwait(false).GetAwaiter().GetResult();

        // 207 is used whatever the outcome, so callers must read the per-group results to learn
        // which returns succeeded.
        var response = new ReturnEntitlementGroupResponse()
        {
            ResponseCode = 207,
            ResponseStatus = "Success",
            ReturnEntitlementGroupResults = ReturnEntitlementGroupResult.ToIpcResult(aggregateResult.ResultsWithCode).ToList(),
            AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList())
        };

        // Only the status text changes on aggregate failure; per-group results and the 207 code
        // are kept.
        if (aggregateResult != null && !aggregateResult.Success)
        {
            m_Logger.LogError(aggregateResult.Error);
            response.ResponseStatus = aggregateResult.Error;
        }

        return response;
    }
}
