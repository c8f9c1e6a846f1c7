using Newtonsoft.Json;

namespace Quabevia.Licensing.Infrastructure
{
    /// <summary>
    /// An RFC 7807 problem details body (application/problem+json); members the standard does not
    /// name, such as "errorCode", land in <see cref="Extensions"/>.
    /// </summary>
    public class ProblemDetails
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("instance")]
        public string Instance { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> Extensions { get; set; } = new Dictionary<string, object>();

        public override string ToString() => $"{Status} {Title}: {Detail}";
    }
}
