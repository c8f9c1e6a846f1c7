/*
 * Keeps authentication tokens in a private in-memory cache keyed by caller-chosen strings, each
 * expiring a grace period before the token's own lifetime ends. Providers check it before fetching
 * a token and store the fetched token afterwards. Sharing depends on sharing the instance, because
 * each instance owns its own cache.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using Quabevia.Licensing.Genesis.Authentication;

namespace Quabevia.Licensing.Genesis
{
    public class TokenCacheManager
    {
        const int gracePeriod = 30; // In seconds

        // This is a form of Cache Aside pattern
        // This is the general key for the Genesis access token
        public const string GenesisAccessTokenKey = "GenesisAccessToken";

        IMemoryCache m_TokenCache = new MemoryCache(new MemoryCacheOptions());

        public void AddOrUpdateToken(string key, AuthenticationToken token)
        {
            // Example: ExpiresIn 3600 gives an absolute expiry 3570 seconds from now. NeverRemove
            // keeps the entry through memory-pressure compaction, so it goes only on expiry, on
            // replacement, or through RemoveToken.
            m_TokenCache.Set(key, token, new MemoryCacheEntryOptions
            {
                Priority = CacheItemPriority.NeverRemove,
                AbsoluteExpiration = DateTime.UtcNow.AddSeconds(token.ExpiresIn - gracePeriod)
            });
        }

        public bool TryGetToken(string key, out AuthenticationToken token)
        {
            token = null;

            if (m_TokenCache.TryGetValue(key, out AuthenticationToken genesisToken))
            {
                token = genesisToken;
                return true;
            }

            return false;
        }

        public void RemoveToken(string key)
        {
            m_TokenCache.Remove(key);
        }
    }
}
