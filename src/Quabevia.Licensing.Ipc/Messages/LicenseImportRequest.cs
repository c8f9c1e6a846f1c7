/*
 * Request carrying a license path; its type name is a literal equal to the class name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class LicenseImportRequest : Message
    {
        public new const string RequestMessageType = "LicenseImportRequest";

        public string LicensePath { get; set; }

        public LicenseImportRequest() : base(RequestMessageType)
        {

        }
    }
}
