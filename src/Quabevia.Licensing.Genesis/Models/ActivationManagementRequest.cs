/*
 * Names the seats to activate and the seats to deactivate, each as a SeatSelection, along with
 * string key-value context.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Genesis.Models
{
    public class ActivationManagementRequest
    {
        public SeatSelection Activate { get; set; }
        public SeatSelection Deactivate { get; set; }
        public IDictionary<string, string> Context { get; set; }
    }
}
