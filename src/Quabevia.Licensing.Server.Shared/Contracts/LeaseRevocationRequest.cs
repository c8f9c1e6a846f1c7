/*
 * Carries the reason for revoking a lease; the private parameterless constructor sets "N/A".
 */
namespace Quabevia.Licensing.Server.Shared.Contracts
{
    public class LeaseRevocationRequest
    {
        private LeaseRevocationRequest()
        {
            Reason = "N/A";
        }

        public LeaseRevocationRequest(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; set; }
    }
}
