/*
 * IPC request with a SeatSelection for Activate and one for Deactivate; JsonSerializer builds it
 * when the MessageType tag equals its class name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ActivationManagementRequest : Message
    {
        public new const string RequestMessageType = nameof(ActivationManagementRequest);

        public ActivationManagementRequest() : base(RequestMessageType)
        {
        }

        public SeatSelection Activate { get; set; }
        public SeatSelection Deactivate { get; set; }
        public bool ForceUpdateLicense { get; set; }
    }
}
