/*
 * Reply carrying a collection of Seat records; Seats stays null until the sender assigns it.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class GetSeatsResponse : Response
    {
        public new const string ResponseMessageType = nameof(GetSeatsResponse);

        public ICollection<Seat> Seats { get; set; }

        public GetSeatsResponse() : base(ResponseMessageType)
        {
        }
    }
}
