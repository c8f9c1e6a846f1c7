/*
 * IPC request carrying a day count; its class name is the MessageType tag for deserialization.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class BorrowLicenseRequest : Message
    {
        public new const string RequestMessageType = nameof(BorrowLicenseRequest);

        public BorrowLicenseRequest() : base(RequestMessageType)
        {
        }

        public int Days { get; set; }
    }
}
