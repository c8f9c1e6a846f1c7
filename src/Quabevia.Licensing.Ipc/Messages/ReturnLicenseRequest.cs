/*
 * Request that carries an access token beside the common Message fields in order to return a
 * license.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnLicenseRequest : Message
    {
        public new const string RequestMessageType = nameof(ReturnLicenseRequest);

        public string AccessToken { get; set; }

        public ReturnLicenseRequest() : base(RequestMessageType)
        {
            
        }
    }
}
