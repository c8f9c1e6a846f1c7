/*
 * Reply to a ULF activation request; it adds only its type name to Response.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ULFActivationResponse : Response
    {
        public new const string ResponseMessageType = nameof(ULFActivationResponse);

        public ULFActivationResponse() : base(ResponseMessageType)
        {
        }
    }
}
