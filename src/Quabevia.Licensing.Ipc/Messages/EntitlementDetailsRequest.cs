/*
 * A request message with no fields of its own, tagged with its class name as type.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementDetailsRequest : Message
    {
        public new const string RequestMessageType = nameof(EntitlementDetailsRequest);

        public EntitlementDetailsRequest() : base(RequestMessageType)
        {
        }
    }
}
