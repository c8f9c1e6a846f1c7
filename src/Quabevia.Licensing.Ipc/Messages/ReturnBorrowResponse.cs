/*
 * Reply to a return borrow request; it adds only its type name to Response.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ReturnBorrowResponse : Response
    {
        public new const string ResponseMessageType = nameof(ReturnBorrowResponse);

        public ReturnBorrowResponse() : base(ResponseMessageType)
        {

        }
    }
}
