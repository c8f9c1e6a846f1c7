/*
 * Response giving back a FilePath; the class name serves as the tag JsonSerializer uses to rebuild
 * it.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class AlfGenerationResponse : Response
    {
        public new const string ResponseMessageType = nameof(AlfGenerationResponse);

        public AlfGenerationResponse() : base(ResponseMessageType)
        {
        }

        public string FilePath { get; set; }
    }
}
