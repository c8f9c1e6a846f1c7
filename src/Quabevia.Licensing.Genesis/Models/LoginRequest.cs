/*
 * Login body sent by the username and password provider. The JSON attributes set the snake_case
 * wire names, and grant_type defaults to password, so callers never need to set it.
 */
using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Models
{
    public class LoginRequest
    {
        const string k_PasswordGrantType = "password";

        [JsonProperty("client_id")]
        public string ClientId { get; set; }
            
        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }
            
        [JsonProperty("username")]
        public string Username { get; set; }
            
        [JsonProperty("password")]
        public string Password { get; set; }
            
        [JsonProperty("grant_type")]
        public string GrantType { get; set; } = k_PasswordGrantType;
    }
}
