/*
 * Request that carries one serial string for validation beside the common Message fields.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class SerialNumberValidationRequest : Message
    {
        public new const string RequestMessageType = nameof(SerialNumberValidationRequest);

        public SerialNumberValidationRequest() : base(RequestMessageType)
        {
        }

        public string Serial { get; set; }
    }
}
