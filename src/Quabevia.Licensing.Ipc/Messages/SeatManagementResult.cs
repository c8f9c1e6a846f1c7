/*
 * A SubStatus result tagged with the id of the seat it concerns.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class SeatManagementResult : SubStatus
    {
        public string SeatId { get; set; }
    }
}
