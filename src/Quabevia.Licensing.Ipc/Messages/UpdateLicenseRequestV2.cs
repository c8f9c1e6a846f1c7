using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class UpdateLicenseRequestV2 : Message
    {
        /// <summary>
        /// A separate tag from UpdateLicenseRequest, so the two types are routed independently.
        /// </summary>
        public new const string RequestMessageType = nameof(UpdateLicenseRequestV2);
        public UpdateLicenseRequestV2() : base(RequestMessageType)
        {
        }
        public string AccessToken { get; set; }
        public string OrgId { get; set; }
        public string ProjectId { get; set; }
        /// <summary>
        /// The same fields as UpdateLicenseRequest; only the type tag and the paired response
        /// differ.
        /// </summary>
        public IEnumerable<LicenseTypes> LicenseTypes { get; set; }

        /// <summary>
        /// Force fetches a fresh copy of the license from the Server.
        /// The standard behaviour is to only interact with the server every X hours/days, to make sure
        /// all the required information are local on the machine for a safe and short start-up time.
        /// This property makes sure that the latest up to date license is downloaded from the server
        /// </summary>
        public bool ForceUpdateLicense { get; set; }
    }
}
