namespace Quabevia.Licensing.Ipc.Messages
{
    public class ULFActivationRequest : Message
    {
        public new const string RequestMessageType = nameof(ULFActivationRequest);

        public ULFActivationRequest() : base(RequestMessageType)
        {
        }

        /// <summary>
        /// Null unless set.
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Force fetches a fresh copy of the license from the Server.
        /// The standard behaviour is to only interact with the server every X hours/days, to make sure
        /// all the required information are local on the machine for a safe and short start-up time.
        /// This property makes sure that the latest up to date license is downloaded from the server
        /// </summary>
        public bool ForceUpdateLicense { get; set; }
    }
}
