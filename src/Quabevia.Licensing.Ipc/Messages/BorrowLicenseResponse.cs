/*
 * A response message with no fields of its own; its type tag is its class name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class BorrowLicenseResponse : Response
    {
        public new const string ResponseMessageType = nameof(BorrowLicenseResponse);

        public BorrowLicenseResponse() : base(ResponseMessageType)
        {
        }
    }
}
