/*
 * Request for seats with one added string field, orgId, and its class name as MessageType.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class GetSeatsRequest : Message
    {
        public new const string RequestMessageType = nameof(GetSeatsRequest);
        
        public string orgId { get; set; }
        public GetSeatsRequest() : base(RequestMessageType)
        {
        }
    }
}
