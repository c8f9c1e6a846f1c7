/*
 * Holds the seat results, each with a seat id, a status code and a message.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Genesis.Models
{
    public class ActivationManagementResponse
    {
        public ICollection<SeatManagementResult> Results { get; set; }
    }
}
