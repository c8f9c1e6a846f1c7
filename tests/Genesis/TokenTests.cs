/*
 * Checks the login flow and token caching of the authentication providers, using LoopbackServer as
 * the login endpoint and Config from GenesisClientTests for its URLs. Both tests rest on one rule:
 * a cached token counts as expired 30 seconds before its expires_in runs out.
 */
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Genesis.Authentication;
using Xunit;

namespace Quabevia.Licensing.Tests.Genesis
{
    public class TokenTests
    {
        [Theory]
        // The token is cached for expires_in - 30 seconds: 3600 serves the second call from the
        // cache, 30 expires at once, so the second call logs in again.
        [InlineData(3600, 1)]
        [InlineData(30, 2)]
        public async Task Password_provider_posts_login_and_caches_token_until_it_expires(int expiresIn, int expectedLogins)
        {
            using var server = new LoopbackServer(_ => (200, "application/json",
                "{\"access_token\":\"tok-1\",\"token_type\":\"Bearer\",\"expires_in\":" + expiresIn + "}"));
            // The provider posts to AuthenticationUrl with the configured client id plus the given
            // user name and password.
            var provider = new PasswordUsernameAuthenticationTokenProvider(new HttpClient(), GenesisClientTests.Config(server.BaseUrl),
                new TokenCacheManager(), "user", "secret");

            var first = await provider.GetAuthToken();
            var second = await provider.GetAuthToken();

            Assert.Equal(("tok-1", expiresIn), (first.Value.AccessToken, first.Value.ExpiresIn));
            Assert.Equal("tok-1", second.Value.AccessToken);
            Assert.Equal(expectedLogins, server.Requests.Count);
            var login = server.Requests[0];
            Assert.Equal("POST /core/api/login", login.Method + " " + login.PathAndQuery);
            var body = JObject.Parse(login.Body);
            Assert.Equal(("local-client", "user", "secret", "password"),
                ((string)body["client_id"], (string)body["username"], (string)body["password"], (string)body["grant_type"]));
            // The login body is expected to carry no client_secret at all.
            Assert.False(body.ContainsKey("client_secret"));
        }

        [Fact]
        public async Task Cached_token_expires_thirty_seconds_before_the_token_does()
        {
            var cache = new TokenCacheManager();
            // ExpiresIn 31 leaves a cache life of 31 - 30 = 1 second.
            cache.AddOrUpdateToken(TokenCacheManager.GenesisAccessTokenKey, new AuthenticationToken { AccessToken = "tok", ExpiresIn = 31 });
            var provider = new CacheTokenProvider(cache);

            Assert.Equal("tok", (await provider.GetAuthToken()).Value.AccessToken);
            // 1.5 seconds is past that one second, so the provider now reports failure instead of
            // the token.
            await Task.Delay(1500);
            Assert.False((await provider.GetAuthToken()).Success);
        }
    }
}
