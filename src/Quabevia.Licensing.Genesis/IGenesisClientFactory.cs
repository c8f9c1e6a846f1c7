/*
 * Offers four ways to build a client: the provider factory's three token sources, plus one that
 * accepts any ready IAuthenticationTokenProvider.
 */
using System.Net.Http;
using Quabevia.Licensing.Genesis.Authentication;

namespace Quabevia.Licensing.Genesis
{
    public interface IGenesisClientFactory
    {
        IGenesisClient CreateFromLogin(string username, string password);
        IGenesisClient CreateFromToken(string token);
        IGenesisClient CreateFromTokenCache();
        IGenesisClient CreateFromAuthProvider(IAuthenticationTokenProvider provider);
    }
}
