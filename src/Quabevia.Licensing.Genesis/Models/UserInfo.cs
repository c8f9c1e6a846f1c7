/*
 * User profile read from JSON, with snake_case keys mapped to properties; created_at stays a
 * string and is not parsed into a date.
 */
using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Models
{
    public class UserInfo
    {
        [JsonProperty("foreign_key")]
        public string ForeignKey { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("primary_org")]
        public string PrimaryOrg { get; set; }

        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
    }
}
