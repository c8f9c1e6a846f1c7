/*
 * Response with no fields of its own; its tag is the class name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class AccessTokenResponse : Response
    {
        public new const string ResponseMessageType = nameof(AccessTokenResponse);

        public AccessTokenResponse() : base(ResponseMessageType)
        {
        }
    }
}
