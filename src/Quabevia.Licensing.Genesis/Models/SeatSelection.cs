/*
 * Selects either every seat or a listed set of seats. The private constructor means instances come
 * only from the two factory methods.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Genesis.Models
{
    public class SeatSelection
    {
        public bool All { get; set; }
        public ICollection<string> Ids { get; set; }

        SeatSelection()
        { }

        public static SeatSelection AllSeats() => new SeatSelection { All = true };

        /// <summary>
        /// AllSeats leaves Ids null, while this method stores the given array, which is fixed-size,
        /// so calling Add on Ids throws.
        /// </summary>
        public static SeatSelection FromSeats(params string[] seatIds) => new SeatSelection { All = false, Ids = seatIds };
    }
}
