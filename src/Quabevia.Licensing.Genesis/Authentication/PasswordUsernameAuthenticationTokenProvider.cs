/*
 * Gets an access token by posting the configured client id and secret, plus a username and
 * password, as JSON to the authentication URL, and caches a successful response in the shared
 * TokenCacheManager. The cache key is fixed at construction from the credentials. GetAuthToken
 * therefore serves from cache until the entry expires or ClearAuthToken removes it, and only then
 * logs in again. A refused login returns a failed Result holding the status code and response
 * body; exceptions from the HTTP call are not caught here.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Genesis.Authentication
{
    public class PasswordUsernameAuthenticationTokenProvider : IAuthenticationTokenProvider
    {
        IGenesisConfiguration m_Configuration;
        HttpClient m_HttpClient;
        TokenCacheManager m_TokenCacheManager;
        string m_Username;
        string m_Password;
        string m_CacheKey;

        public PasswordUsernameAuthenticationTokenProvider(HttpClient httpClient, IGenesisConfiguration configuration, TokenCacheManager tokenCacheManager, string username, string password)
        {
            m_Configuration = configuration;
            m_HttpClient = httpClient;
            m_TokenCacheManager = tokenCacheManager;
            m_Username = username;
            m_Password = password;
            m_CacheKey = MakeCacheKey(m_Username, m_Password);
        }

        public async Task<Result<AuthenticationToken>> GetAuthToken()
        {
            // A cache hit skips the request entirely. The entry lapses shortly before the token's
            // stated lifetime, as set in TokenCacheManager.
            if (m_TokenCacheManager.TryGetToken(m_CacheKey, out var foundToken))
            {
                return Result.Ok(foundToken);
            }

            var loginRequest = new LoginRequest
            {
                ClientId = m_Configuration.ClientId,
                ClientSecret = m_Configuration.ClientSecret,
                Username = m_Username,
                Password = m_Password
            };

            using var content = CreateJsonRequestContent(loginRequest);
            using var response = await m_HttpClient.PostAsync(m_Configuration.AuthenticationUrl, content);
            var responsePayload = await response.Content.ReadAsStringAsync();

            // Any non-2xx status takes the failure branch and caches nothing, so the next call
            // tries the login again.
            if (response.IsSuccessStatusCode)
            {
                var login = JsonConvert.DeserializeObject<AuthenticationToken>(responsePayload);
                m_TokenCacheManager.AddOrUpdateToken(m_CacheKey, login);
                return Result.Ok(login);
            }

            return Result.Fail<AuthenticationToken>($"Failed getting authentication token. {response.StatusCode}: {responsePayload}");
        }

        public void ClearAuthToken()
        {
            m_TokenCacheManager.RemoveToken(m_CacheKey);
        }

        static HttpContent CreateJsonRequestContent<TRequest>(TRequest request)
        {
            // Null properties are left out of the JSON; for example, a null client secret sends no
            // client_secret key at all rather than a null value.
            var jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var requestJson = JsonConvert.SerializeObject(request, jsonSettings);
            return new StringContent(requestJson, Encoding.UTF8, "application/json");
        }
        
        static string MakeCacheKey(string username, string password)
        {
            return username + ":" + password;
        }
    }
}
