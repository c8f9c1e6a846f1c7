namespace Quabevia.Licensing.Ipc.Messages
{
    public class EntitlementDetailsResponse : Response
    {
        public new const string ResponseMessageType = nameof(EntitlementDetailsResponse);

        public EntitlementDetailsResponse() : base(ResponseMessageType)
        {
        }
    }
}
