/*
 * Wraps a caller-supplied token as an AuthenticationToken that carries only AccessToken; nothing
 * is cached or refreshed.
 */
using System.Threading.Tasks;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Genesis.Authentication
{
    public class ExternalTokenProvider : IAuthenticationTokenProvider
    {
        string m_Token;

        public ExternalTokenProvider(string token)
        {
            m_Token = token;
        }

        public Task<Result<AuthenticationToken>> GetAuthToken()
        {
            // Null and empty strings both fail, which also covers the state after ClearAuthToken,
            // since no new token can be obtained.
            if (string.IsNullOrEmpty(m_Token))
            {
                return Task.FromResult(Result.Fail<AuthenticationToken>("Failed getting authentication token."));
            }

            return Task.FromResult(Result.Ok(new AuthenticationToken { AccessToken = m_Token }));
        }

        public void ClearAuthToken()
        {
            m_Token = null;
        }
    }
}
