/*
 * Wires one TokenCacheManager into both the pipe server's controller mapper and a GenesisClient,
 * through CacheTokenProvider. A token handed to the AccessTokenRequest controller therefore
 * becomes the credential OptOutConfigPeriodicUpdateService uses against a StandIn on a free
 * loopback port. The StandIn's data folder holds optout.json, which sets its opt-out answer. The
 * sync writes the result into user/services-config.json in that same folder through
 * JsonConfigFileUpdater.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Client;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Analytics;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Genesis.Authentication;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Stubs.RemoteServices;
using Quabevia.Licensing.Tests.Genesis;
using Xunit;
using PlatformFileSystem = Quabevia.Licensing.Platform.FileSystem.FileSystem;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

public class AccessTokenAndOptOutTests
{
    /// <summary>
    /// The token an AccessTokenRequest caches is the one the opt-out sync signs in with; the sync
    /// writes the identity stand-in's answer to the user services file. An empty value clears the
    /// token (and the licensing header's), so the next sync fails and the file keeps its value.
    /// </summary>
    [Fact]
    public async Task TheCachedAccessTokenDrivesTheOptOutSyncUntilAnEmptyValueClearsIt()
    {
        var port = Loopback.FreePort();
        var data = Directory.CreateTempSubdirectory("standin-").FullName;
        File.WriteAllText(Path.Combine(data, "optout.json"), "{\"optOutStatus\": true}");
        using var standIn = StandIn.Start(data, port);
        var userConfig = Path.Combine(data, "user", "services-config.json");
        // A single instance is registered as a singleton, so the controller and CacheTokenProvider
        // read and write the same cache.
        var tokenCache = new TokenCacheManager();
        var mapper = new ServiceCollection().AddLogging().AddSingleton(tokenCache).AddMultiClientPipeServer()
            .BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IControllerMapper>();
        var genesis = new GenesisClient(new HttpClient(), GenesisClientTests.Config($"http://127.0.0.1:{port}/"), new CacheTokenProvider(tokenCache));
        using var sync = new OptOutConfigPeriodicUpdateService(NullLogger<OptOutConfigPeriodicUpdateService>.Instance,
            new OptOutStatusProvider(NullLogger<OptOutStatusProvider>.Instance, genesis),
            new JsonConfigFileUpdater(userConfig, new PlatformFileSystem(new RuntimeInfo(), NullLogger<PlatformFileSystem>.Instance, new PlatformPermissionService())));
        // Each call uses a new PipeContext, so the token reaches the sync only through the shared
        // cache and HeaderHttpHandler, not through a pipe context.
        Response Send(string value) => mapper.GetController("AccessTokenRequest", new PipeContext())
            .HandleRequest(new AccessTokenRequest { Value = value, Expiration = 1893456000 });

        Assert.Equal(200, Send("user-token").ResponseCode);
        // HeaderHttpHandler.TokenInfo is static, so the controller's update is visible
        // process-wide.
        Assert.Equal("user-token", HeaderHttpHandler.TokenInfo.Item1);
        await sync.SyncOptOutConfig(CancellationToken.None);
        Assert.True((bool)JObject.Parse(File.ReadAllText(userConfig))["optOutAnalyticsCache"]);

        // The answer is flipped to false before the token is cleared. If the second sync still
        // signed in, the file would turn false, so it staying true shows the sync failed.
        File.WriteAllText(Path.Combine(data, "optout.json"), "{\"optOutStatus\": false}");
        Assert.Equal(200, Send("").ResponseCode);
        await sync.SyncOptOutConfig(CancellationToken.None);

        Assert.False(tokenCache.TryGetToken(TokenCacheManager.GenesisAccessTokenKey, out _));
        // Clearing leaves the header's token as an empty string with UnixEpoch as its time.
        Assert.Equal((string.Empty, DateTime.UnixEpoch), HeaderHttpHandler.TokenInfo);
        Assert.True((bool)JObject.Parse(File.ReadAllText(userConfig))["optOutAnalyticsCache"]);
        Directory.Delete(data, true);
    }
}
