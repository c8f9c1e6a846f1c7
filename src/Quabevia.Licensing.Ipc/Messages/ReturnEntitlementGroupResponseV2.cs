/*
 * Version two reply that builds on MultiStatusResponse with SubStatus items and starts Results as
 * an empty list.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnEntitlementGroupResponseV2: MultiStatusResponse<SubStatus>
    {
        public new const string ResponseMessageType = nameof(ReturnEntitlementGroupResponseV2);
        public ReturnEntitlementGroupResponseV2() : base(ResponseMessageType)
        {
            Results = new List<SubStatus>();
        }
    }
}
