using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementsRequest : Message
    {
        /// <summary>
        /// Hides any base member of the same name; the value is the class name, so a rename changes
        /// what goes on the wire.
        /// </summary>
        public new const string RequestMessageType = nameof(EntitlementsRequest);
        
        /// <summary>
        /// Not initialized, so this is null unless the sender assigns it.
        /// </summary>
        public IEnumerable<string> Entitlements { get; set; }
        
        /// <summary>
        /// Force fetches a fresh copy of the license from the Server.
        /// The standard behaviour is to only interact with the server every X hours/days, to make sure
        /// all the required information are local on the machine for a safe and short start-up time.
        /// This property makes sure that the latest up to date license is downloaded from the server
        /// </summary>
        public bool ForceUpdateLicense { get; set; }
        public EntitlementsRequest() : base(RequestMessageType)
        {
        
        }
    }
}
