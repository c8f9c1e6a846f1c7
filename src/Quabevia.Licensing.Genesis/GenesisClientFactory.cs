/*
 * Builds clients that share one configuration and use the named "GenesisClient" HttpClient, but
 * each carry their own token provider. The login, token and token-cache methods differ only in how
 * AuthProviderFactory makes that provider, and all of them finish in CreateFromAuthProvider. T is
 * created by reflection with (HttpClient, IGenesisConfiguration, IAuthenticationTokenProvider), so
 * it needs a public constructor taking exactly those, besides the parameterless one that new()
 * demands.
 */
using System;
using System.Net.Http;
using Quabevia.Licensing.Genesis.Authentication;

namespace Quabevia.Licensing.Genesis
{
    public class GenesisClientFactory<T> : IGenesisClientFactory
        where T: class, IGenesisClient, new()
    {
        private IHttpClientFactory m_HttpClientFactory;
        private IGenesisConfiguration m_Configuration;
        private IAuthProviderFactory m_AuthProviderFactory;

        public GenesisClientFactory(IHttpClientFactory httpClientFactory, IGenesisConfiguration configuration, IAuthProviderFactory authProviderFactory)
        {
            m_HttpClientFactory = httpClientFactory;
            m_Configuration = configuration;
            m_AuthProviderFactory = authProviderFactory;
        }

        public IGenesisClient CreateFromLogin(string username, string password)
        {
            var provider = m_AuthProviderFactory.CreateFromLogin(username, password);
            return CreateFromAuthProvider(provider);
        }

        public IGenesisClient CreateFromToken(string token)
        {
            var provider = m_AuthProviderFactory.CreateFromToken(token);
            return CreateFromAuthProvider(provider);
        }

        public IGenesisClient CreateFromTokenCache()
        {
            var provider = m_AuthProviderFactory.CreateFromTokenCacheManager();
            return CreateFromAuthProvider(provider);
        }

        public IGenesisClient CreateFromAuthProvider(IAuthenticationTokenProvider provider)
        {
            // Each call gets a client from IHttpClientFactory under the same name that
            // DependencyInjection registers its timeout and retry handlers for.
            return Activator.CreateInstance(typeof(T), m_HttpClientFactory.CreateClient("GenesisClient"), m_Configuration, provider) as T;
        }
    }
}
