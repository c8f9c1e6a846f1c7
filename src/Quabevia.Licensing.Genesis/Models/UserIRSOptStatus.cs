/*
 * Reads a single opt-out flag from the optOutStatus key.
 */
using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Models
{
    public class UserIRSOptStatus
    {
        [JsonProperty("optOutStatus")]
        public bool OptOutStatus { get; set; }
    }
}
