/*
 * Abstracts creating token providers from login credentials, an existing token string, or the
 * shared token cache.
 */
namespace Quabevia.Licensing.Genesis.Authentication
{
    public interface IAuthProviderFactory
    {
        IAuthenticationTokenProvider CreateFromLogin(string username, string password);
        IAuthenticationTokenProvider CreateFromToken(string token);
        IAuthenticationTokenProvider CreateFromTokenCacheManager();
    }
}
