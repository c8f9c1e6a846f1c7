/*
 * Carries a reply that describes entitlement groups as a list of per-group records, each holding
 * its own nested list of validation errors.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementGroupsDetailsResponse : Response
    {
        /// <summary>
        /// Hides Response.ResponseMessageType with this class's name, and the constructor passes it
        /// to the base so that MessageType identifies this reply.
        /// </summary>
        public new const string ResponseMessageType = nameof(EntitlementGroupsDetailsResponse);
        public EntitlementGroupsDetailsResponse() : base(ResponseMessageType)
        {
        }
        /// <summary>
        /// No constructor here creates this list, so it stays null until the sender fills it.
        /// </summary>
        public IList<EntitlementGroupDetailIpcDto> EntitlementGroupsDetails { get; set; }
        public class EntitlementGroupDetailIpcDto
        {
            public string ProductName { get; set; }
            public string ProductType { get; set; }
            public string EntitlementGroupId { get; set; }
            public string EntitlementGroupIdHash { get; set; }
            public string LicenseType { get; set; }
            public string LicenseFilePath { get; set; }
            public bool IsManual { get; set; }
            /// <summary>
            /// All four dates are kept as strings, so their format is whatever the sender writes.
            /// </summary>
            public string StartDate { get; set; }
            public string ExpirationDate { get; set; }
            public string SubscriptionEndDate { get; set; }
            public string UpdateDate { get; set; }
            public string Status { get; set; }
            /// <summary>
            /// Also null unless set, since nothing here creates it.
            /// </summary>
            public IList<ValidationErrorIpcDto> ValidationErrors { get; set; }
            public class ValidationErrorIpcDto
            {
                public string Message { get; set; }
                public string Code { get; set; }
            }
        }
    }
}
