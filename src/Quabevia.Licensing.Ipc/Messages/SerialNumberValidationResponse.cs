/*
 * Reply whose IsValid flag carries the validation result; it is false unless the sender sets it.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class SerialNumberValidationResponse : Response
    {
        public new const string ResponseMessageType = nameof(SerialNumberValidationResponse);

        public SerialNumberValidationResponse() : base(ResponseMessageType)
        {
        }

        public bool IsValid { get; set; }
    }
}
