/*
 * Opening request in which the client sends its protocol version, a user agent string and an
 * external correlation id.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class HandshakeRequest : Message
    {
        public new const string RequestMessageType = nameof(HandshakeRequest);

        public string ProtocolVersion { get; set; }
        public string UserAgent { get; set; }
        public string ExternalCorrelationId { get; set; }

        public HandshakeRequest() : base(RequestMessageType)
        {

        }
    }
}
