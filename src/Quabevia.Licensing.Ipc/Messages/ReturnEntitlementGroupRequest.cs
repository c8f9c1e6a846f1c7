/*
 * Request listing entitlement group ids to return; the constructor starts an empty list so that
 * callers can add ids at once.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnEntitlementGroupRequest : Message
    {
        public new const string RequestMessageType = nameof(ReturnEntitlementGroupRequest);
        public ReturnEntitlementGroupRequest() : base(RequestMessageType)
        {
            EntitlementGroupIds = new List<string>();
        }
        public ICollection<string> EntitlementGroupIds { get; set; }
    }
}
