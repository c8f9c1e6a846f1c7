/*
 * Common contract for token sources: failures come back as a failed Result, and ClearAuthToken
 * drops the current token.
 */
using System.Threading.Tasks;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Genesis.Authentication
{
    public interface IAuthenticationTokenProvider
    {
        Task<Result<AuthenticationToken>> GetAuthToken();
        void ClearAuthToken();
    }
}
