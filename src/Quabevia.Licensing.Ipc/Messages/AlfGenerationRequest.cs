/*
 * IPC request with a file path and version text; its class name is the MessageType tag
 * JsonSerializer matches, case-sensitively.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class AlfGenerationRequest : Message
    {
        public new const string RequestMessageType = nameof(AlfGenerationRequest);

        public AlfGenerationRequest() : base(RequestMessageType)
        {
        }

        public string FilePath { get; set; }
        public string QuabeviaVersion { get; set; }
    }
}
