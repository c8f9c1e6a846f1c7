using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Authentication
{
    /// <summary>
    /// The login answer (OAuth-style snake_case names, like LoginRequest); also built directly from
    /// an external or pushed token. ExpiresIn is in seconds from now.
    /// </summary>
    public class AuthenticationToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
