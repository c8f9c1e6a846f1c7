/*
 * Reply to a feature status request; it adds only its type name to Response.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class FeatureStatusResponse : Response
    {
        public new const string ResponseMessageType = nameof(FeatureStatusResponse);
        public FeatureStatusResponse() : base(ResponseMessageType)
        {

        }
    }
}
