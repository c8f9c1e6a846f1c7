/*
 * Reply to a license import; its type name is a literal equal to the class name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class LicenseImportResponse : Response
    {
        public new const string ResponseMessageType = "LicenseImportResponse";

        public LicenseImportResponse() : base(ResponseMessageType)
        {
        }
    }
}
