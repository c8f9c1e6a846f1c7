using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class ReturnEntitlementGroupService : IReturnEntitlementGroupService
    {
        public ReturnEntitlementGroupService() => throw new NotImplementedException();

        public Task<AggregatedResultsWithCode<string>> ReturnEntitlementGroups(IList<string> entitlementGroupIds) => throw new NotImplementedException();
    }
}
