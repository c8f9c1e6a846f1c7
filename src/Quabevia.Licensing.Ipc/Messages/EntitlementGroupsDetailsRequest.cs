/*
 * A request message carrying nothing but its type tag, which is its class name passed to Message.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementGroupsDetailsRequest : Message
    {
        public new const string RequestMessageType = nameof(EntitlementGroupsDetailsRequest);

        public EntitlementGroupsDetailsRequest() : base(RequestMessageType)
        {
        }
    }
}
