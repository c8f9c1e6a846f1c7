/*
 * Receives an access token over IPC and stores it in two places: the token cache under the key
 * "GenesisAccessToken" with a relative lifetime, and HeaderHttpHandler.TokenInfo with an absolute
 * expiry. An empty value clears both, and the reply is always code 200.
 */
using Microsoft.Extensions.Logging;

using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Genesis.Authentication;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    class AccessTokenController : Controller<AccessTokenRequest>
    {
        private readonly TokenCacheManager m_TokenCacheManager;
        private readonly ILogger<AccessTokenController> m_Logger;

        /// <summary>
        /// 356 days in seconds, which is 30,758,400. It is used as the cache lifetime when no
        /// positive expiration arrives.
        /// </summary>
        private readonly int k_AccessTokenDefaultExpirationSeconds = (int)TimeSpan.FromDays(356).TotalSeconds;

        public AccessTokenController(ILogger<AccessTokenController> logger, TokenCacheManager tokenCacheManager)
        {
            m_TokenCacheManager = tokenCacheManager;
            m_Logger = logger;
        }

        public override Response HandleRequest(AccessTokenRequest request)
        {
            if (string.IsNullOrEmpty(request.Value))
            {
                m_Logger.LogInformation("Access token is empty, user logged out");
                m_TokenCacheManager.RemoveToken("GenesisAccessToken");
                // Resets the shared token pair to an empty token that expires at the epoch, to
                // match the cache removal above.
                HeaderHttpHandler.TokenInfo = (string.Empty, DateTime.UnixEpoch);
            }
            else
            {
                var token = new AuthenticationToken
                {
                    AccessToken = request.Value,
                    ExpiresIn = CalculateAccessTokenExpirationSecondsFromNow(request.Expiration),
                };
                m_Logger.LogInformation("Got access token (expires in {token.ExpiresIn} seconds)", token.ExpiresIn);
                m_TokenCacheManager.AddOrUpdateToken("GenesisAccessToken", token);
                // Unlike the cache entry, this keeps the raw absolute expiry, so an expiration of
                // 0 gives the epoch here while the cache gets the fallback lifetime.
                HeaderHttpHandler.TokenInfo = (request.Value, DateTime.UnixEpoch.AddSeconds(request.Expiration));
            }

            return new AccessTokenResponse
            {
                ResponseCode = 200,
            };
        }

        /// <summary>
        /// Treats expiration as Unix seconds and returns the seconds left from now, truncated, so
        /// an expiration 3600.7 seconds ahead gives 3600. Zero or negative values get the default
        /// instead.
        /// </summary>
        int CalculateAccessTokenExpirationSecondsFromNow(double expiration)
        {
            if (expiration > 0)
            {
                return (int)(DateTime.UnixEpoch.AddSeconds(expiration) - DateTime.UtcNow).TotalSeconds;
            }

            // Fallback in case we get an invalid value, we still need to cache the token as IPC is the main access point for the token
            return k_AccessTokenDefaultExpirationSeconds;
        }
    }
}
