using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementDetailsResponse : Response
    {
        public new const string ResponseMessageType = nameof(EntitlementDetailsResponse);

        public EntitlementDetailsResponse() : base(ResponseMessageType)
        {
        }

        /// <summary>
        /// One entry per entitlement of each valid entitlement group.
        /// </summary>
        public IList<EntitlementDetailIpcDto> EntitlementDetails { get; set; }

        public class EntitlementDetailIpcDto
        {
            public string EntitlementId { get; set; }
            public int Count { get; set; }
            /// <summary>
            /// The entitlement's custom data as XML text; null when it has none.
            /// </summary>
            public string CustomData { get; set; }
            public string EntitlementGroupId { get; set; }
        }
    }
}
