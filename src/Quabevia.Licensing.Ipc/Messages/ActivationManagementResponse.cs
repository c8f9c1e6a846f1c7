/*
 * Multi-status response of SeatManagementResult items, tagged with its class name so
 * JsonSerializer can rebuild this exact type.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ActivationManagementResponse : MultiStatusResponse<SeatManagementResult>
    {
        public new const string ResponseMessageType = nameof(ActivationManagementResponse);

        public ActivationManagementResponse() : base(ResponseMessageType)
        {
        }
    }
}
