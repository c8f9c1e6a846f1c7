/*
 * Chooses either all seats or a given set of ids; the private constructor leaves the two factory
 * methods as the way outside code builds one.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Ipc.Messages
{
    public class SeatSelection
    {
        public bool All { get; set; }
        public ICollection<string> Ids { get; set; }

        private SeatSelection()
        {
            
        }

        public static SeatSelection AllSeats() => new SeatSelection {All = true};

        public static SeatSelection FromSeats(params string[] seatIds) => new SeatSelection
        {
            All = false,
            Ids = seatIds
        };
    }
}
