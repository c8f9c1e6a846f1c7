/*
 * The constructor starts Seats as an empty list, so a new reply holds no null collection unless
 * one is assigned.
 */
using System.Collections.Generic;
using Seat = Quabevia.Licensing.Ipc.Messages.Seat;

namespace Quabevia.Licensing.Genesis.Models
{
    public class GetSeatsResponse
    {
        public ICollection<Seat> Seats { get; set; }

        public GetSeatsResponse()
        {
            Seats = new List<Seat>();
        }
    }
}
