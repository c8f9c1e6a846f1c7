/*
 * Version two update reply built on MultiStatusResponse of SubStatus, with its class name as type.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class UpdateLicenseResponseV2 : MultiStatusResponse<SubStatus>
    {
        public new const string ResponseMessageType = nameof(UpdateLicenseResponseV2);

        public UpdateLicenseResponseV2() : base(ResponseMessageType)
        {
        }
    }
}
