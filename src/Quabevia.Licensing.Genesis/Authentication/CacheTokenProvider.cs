/*
 * Returns whatever token sits in the shared cache under GenesisAccessTokenKey, with no network
 * call and no refresh.
 */
using System.Threading.Tasks;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Genesis.Authentication
{
    public class CacheTokenProvider : IAuthenticationTokenProvider
    {
        readonly TokenCacheManager m_TokenCacheManager;

        public CacheTokenProvider(TokenCacheManager tokenCacheManager)
        {
            m_TokenCacheManager = tokenCacheManager;
        }

        public Task<Result<AuthenticationToken>> GetAuthToken()
        {
            // Completes synchronously. An entry past its absolute expiration reads as missing, so
            // an expired token yields the failure result.
            return Task.FromResult(m_TokenCacheManager.TryGetToken(TokenCacheManager.GenesisAccessTokenKey, out var token)
                                ? Result.Ok(token)
                                : Result.Fail<AuthenticationToken>("Token not found in cache"));
        }

        public void ClearAuthToken()
        {
            m_TokenCacheManager.RemoveToken(TokenCacheManager.GenesisAccessTokenKey);
        }
    }
}
