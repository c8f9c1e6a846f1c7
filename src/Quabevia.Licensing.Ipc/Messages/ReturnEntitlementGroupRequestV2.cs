/*
 * Same shape as the first version but with its own type name; its id list also starts empty until
 * the setter replaces it.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnEntitlementGroupRequestV2 : Message
    {
        public new const string RequestMessageType = nameof(ReturnEntitlementGroupRequestV2);
        public ReturnEntitlementGroupRequestV2() : base(RequestMessageType)
        {
            EntitlementGroupIds = new List<string>();
        }
        public ICollection<string> EntitlementGroupIds { get; set; }
    }
}
