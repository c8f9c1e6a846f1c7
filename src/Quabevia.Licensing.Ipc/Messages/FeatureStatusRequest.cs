/*
 * Asks for one feature's status, naming the feature as a string rather than as the Feature enum.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class FeatureStatusRequest : Message
    {
        public new const string RequestMessageType = nameof(FeatureStatusRequest);
        public FeatureStatusRequest() : base(RequestMessageType)
        {

        }

        public string Feature { get; set; }
    }
}
