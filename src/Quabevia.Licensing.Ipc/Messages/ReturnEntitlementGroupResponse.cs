/*
 * Reply listing one result per returned entitlement group, plus a helper that maps
 * result-with-code values into those results.
 */
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnEntitlementGroupResponse : Response
    {
        public new const string ResponseMessageType = nameof(ReturnEntitlementGroupResponse);
        public ReturnEntitlementGroupResponse() : base(ResponseMessageType)
        {
            // Starts as an empty list, so results can be added without a null check.
            ReturnEntitlementGroupResults = new List<ReturnEntitlementGroupResult>();
        }

        public List<ReturnEntitlementGroupResult> ReturnEntitlementGroupResults { get; set; }
    }
    public class ReturnEntitlementGroupResult : SubStatus
    {
        public string EntitlementGroupId { get; set; }
        /// <summary>
        /// Maps lazily with Select: Error becomes Message, Code becomes StatusCode and Value
        /// becomes the group id; nothing runs until the result is enumerated, and a null input
        /// throws at the call.
        /// </summary>
        public static IEnumerable<ReturnEntitlementGroupResult> ToIpcResult(IEnumerable<ResultWithCode<string>> returns)
            => returns.Select(x => new ReturnEntitlementGroupResult
            {
                Message = x.Error,
                StatusCode = x.Code,
                EntitlementGroupId = x.Value
            });


    }
}
