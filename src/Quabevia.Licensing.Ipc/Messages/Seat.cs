/*
 * One seat record returned in a seats reply, with dates kept as strings, a 64-bit activations-left
 * count and a flag for this machine.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class Seat
    {
        public string SeatId { get; set; }
        
        public string SubscriptionName { get; set; }

        public string OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public long ActivationsLeft { get; set; }
        public bool IsActivatedOnThisMachine { get; set; }
    }
}
