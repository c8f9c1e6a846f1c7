/*
 * Reply to a return license request; only its type name is added to Response.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnLicenseResponse : Response
    {
        public new const string ResponseMessageType = nameof(ReturnLicenseResponse);

        public ReturnLicenseResponse() : base(ResponseMessageType)
        {
        }
    }
}
