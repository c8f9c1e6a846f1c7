/*
 * Returns the listed entitlement groups asynchronously and collects the outcome as aggregated
 * results with codes, typed on string, not as a single pass or fail.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Communication.Controllers;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;

namespace Quabevia.Licensing.Client.Services
{
    public interface IReturnEntitlementGroupService
    {
        Task<AggregatedResultsWithCode<string>> ReturnEntitlementGroups(IList<string> entitlementGroupIds);
    }
}
