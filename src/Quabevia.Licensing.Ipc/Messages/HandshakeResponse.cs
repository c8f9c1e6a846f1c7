/*
 * Handshake reply returning a protocol version, a session id, a read-only string map of context
 * values, a product version, a machine id and a correlation id, each of which stays null until
 * set.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class HandshakeResponse : Response
    {
        public new const string ResponseMessageType = nameof(HandshakeResponse);

        public string ProtocolVersion { get; set; }

        public string SessionId { get; set; }
        public IReadOnlyDictionary<string, string> Context { get; set; }
        public string AssemblyProductVersion { get; set; }
        public string MachineId { get; set; }
        public string CorrelationId { get; set; }

        public HandshakeResponse() : base(ResponseMessageType)
        {

        }
    }
}
