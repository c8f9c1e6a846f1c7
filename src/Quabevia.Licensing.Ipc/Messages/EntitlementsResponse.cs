/*
 * Reply holding entitlements as a read-only string-to-string map, which stays null until the
 * sender assigns it.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementsResponse : Response
    {
        public new const string ResponseMessageType = nameof(EntitlementsResponse);

        public IReadOnlyDictionary<string, string> Entitlements { get; set; }

        public EntitlementsResponse() : base(ResponseMessageType)
        {

        }
    }
}
