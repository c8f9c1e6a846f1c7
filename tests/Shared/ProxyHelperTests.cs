/*
 * Checks how ProxyHelperCredentials turns the stored proxy authentication string into a
 * NetworkCredential. StoredAuthentication returns one fixed string for any URL, so each test
 * controls the stored value.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.ProxyHelper;
using Xunit;

namespace Quabevia.Licensing.Tests.Shared;

public class ProxyHelperTests
{
    private class StoredAuthentication(string value) : IProxyHelper
    {
        public string GetProxyAuthentication(string url) => value;
    }

    /// <summary>
    /// Only the first colon splits: "user:pa:ss" gives the password "pa:ss", and a string with no
    /// colon is used as both user name and password.
    /// </summary>
    [Theory]
    [InlineData("user:pa:ss", "user", "pa:ss")]
    [InlineData("lonely", "lonely", "lonely")]
    public void CredentialsSplitAtTheFirstColon(string stored, string user, string password)
    {
        var credentials = new ProxyHelperCredentials(NullLogger<ProxyHelperCredentials>.Instance, new StoredAuthentication(stored));

        var credential = credentials.GetCredential(new Uri("http://127.0.0.1:1/"), "Basic");

        Assert.Equal(user, credential.UserName);
        Assert.Equal(password, credential.Password);
    }

    [Fact]
    public void NothingStoredGivesNoCredential()
    {
        // An empty stored string yields a null credential rather than an empty one.
        Assert.Null(new ProxyHelperCredentials(NullLogger<ProxyHelperCredentials>.Instance, new StoredAuthentication(""))
            .GetCredential(new Uri("http://127.0.0.1:1/"), "Basic"));
        // On Linux the native helper is never loaded, so the default helper stores nothing.
        Assert.Null(new ProxyHelperCredentials(NullLogger<ProxyHelperCredentials>.Instance)
            .GetCredential(new Uri("http://127.0.0.1:1/"), "Basic"));
    }
}
