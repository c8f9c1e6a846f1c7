/*
 * A response carrying a list of SubStatus results, or of a subtype; the caller supplies the
 * message type.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class MultiStatusResponse<T> : Response where T : SubStatus
    {
        public List<T> Results { get; set; }

        public MultiStatusResponse(string messageType) : base(messageType)
        {
        }
    }
}
