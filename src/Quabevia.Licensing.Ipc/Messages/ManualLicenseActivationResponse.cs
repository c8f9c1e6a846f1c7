/*
 * Reply to a manual license activation, carrying a file path that stays null until the sender sets
 * it.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ManualLicenseActivationResponse : Response
    {
        public new const string ResponseMessageType = nameof(ManualLicenseActivationResponse);
        public ManualLicenseActivationResponse() : base(ResponseMessageType)
        {
        }

        public string FilePath { get; set; }
    }
}
