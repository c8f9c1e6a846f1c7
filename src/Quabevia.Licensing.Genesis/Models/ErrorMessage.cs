/*
 * Error body shape: field names mapped to their error strings under errors, plus whole messages
 * under full_messages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Models
{
    public class ErrorMessage
    {
        [JsonProperty("errors")]
        public Dictionary<string, string[]> Errors { get; set; }

        [JsonProperty("full_messages")]
        public string[] FullMessages { get; set; }
    }
}
