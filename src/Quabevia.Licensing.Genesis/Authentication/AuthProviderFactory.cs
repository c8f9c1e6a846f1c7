/*
 * Builds the three kinds of token provider from shared dependencies, so every provider it makes
 * uses the same TokenCacheManager instance and therefore the same in-memory cache. Login providers
 * get a fresh named HttpClient on each call, while token and cache providers need no network
 * access.
 */
using System.Net.Http;

namespace Quabevia.Licensing.Genesis.Authentication
{
    public class AuthProviderFactory : IAuthProviderFactory
    {
        readonly IHttpClientFactory m_HttpClientFactory;
        readonly IGenesisConfiguration m_GenesisConfiguration;
        readonly TokenCacheManager m_TokenCacheManager;

        public AuthProviderFactory(IHttpClientFactory httpClientFactory, IGenesisConfiguration genesisConfiguration, TokenCacheManager tokenCacheManager)
        {
            m_HttpClientFactory = httpClientFactory;
            m_GenesisConfiguration = genesisConfiguration;
            m_TokenCacheManager = tokenCacheManager;
        }

        /// <summary>
        /// Each call creates a new provider, but two providers built with the same username and
        /// password still share one cached token through the common cache manager.
        /// </summary>
        public IAuthenticationTokenProvider CreateFromLogin(string username, string password)
        {
            return new PasswordUsernameAuthenticationTokenProvider(
                                m_HttpClientFactory.CreateClient("AuthProvider"),
                                m_GenesisConfiguration,
                                m_TokenCacheManager,
                                username,
                                password);
        }

        public IAuthenticationTokenProvider CreateFromToken(string token)
        {
            return new ExternalTokenProvider(token);
        }

        public IAuthenticationTokenProvider CreateFromTokenCacheManager()
        {
            return new CacheTokenProvider(m_TokenCacheManager);
        }
    }
}
