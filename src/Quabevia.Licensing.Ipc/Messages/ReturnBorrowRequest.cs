/*
 * Request carrying a lease token and a flag for whether a floating fallback is required; the flag
 * defaults to false.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnBorrowRequest : Message
    {
        public new const string RequestMessageType = nameof(ReturnBorrowRequest);

        public ReturnBorrowRequest() : base(RequestMessageType)
        {

        }

        public bool IsFloatingFallbackRequired { get; set; }

        public string LeaseToken { get; set; }
    }
}
