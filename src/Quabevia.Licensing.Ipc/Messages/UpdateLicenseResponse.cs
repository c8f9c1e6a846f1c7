/*
 * Reply to a license update; beyond Response it adds nothing but its type name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class UpdateLicenseResponse : Response
    {
        public new const string ResponseMessageType = nameof(UpdateLicenseResponse);

        public UpdateLicenseResponse() : base(ResponseMessageType)
        {
        }
    }
}
