using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class UpdateLicenseRequest : Message
    {
        public new const string RequestMessageType = nameof(UpdateLicenseRequest);
        public UpdateLicenseRequest() : base(RequestMessageType)
        {
        }

        public string AccessToken { get; set; }
        public string OrgId { get; set; }
        public string ProjectId { get; set; }
        /// <summary>
        /// Null unless set; the values are Floating, GenesisEntitlement or ULF.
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
