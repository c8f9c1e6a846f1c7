/*
 * Base for replies: it adds a numeric response code and a status string to Message, and subclasses
 * pass their own type names.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class Response : Message
    {
        public const string ResponseMessageType = nameof(Response);

        public int ResponseCode { get; set; }
        public string ResponseStatus { get; set; }

        public Response(string messageType) : base(messageType)
        {
        }
    }
}
