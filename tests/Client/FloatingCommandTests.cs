/*
 * Runs the client's floating licence, borrow, session and sync commands as a child process against
 * RemoteStandIn or a LoopbackServer on loopback, and checks exit codes and printed lines. The
 * whole class shares one RemoteStandIn as a fixture; the LoopbackServer tests also inspect the
 * requests the client sent. Usage errors must exit before any request, and a client with no
 * licensing service URL must print the initialization error.
 */
using Quabevia.Licensing.Tests.Genesis;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// The floating licence jobs against the remote stand-in, whose licensing server refuses every
/// grant: each job prints the refusal as the client handles it and exits with its ExitCode.
/// </summary>
public class FloatingCommandTests : IClassFixture<RemoteStandIn>
{
    const string k_InitializationError = "Invalid servicesConfiguration for licensing. Make sure the licensingServiceBaseUrl servicesConfiguration is a valid URL";

    readonly RemoteStandIn m_StandIn;

    public FloatingCommandTests(RemoteStandIn standIn) => m_StandIn = standIn;

    /// <summary>
    /// Each row gives the command line (split on spaces), the expected exit code, and the output
    /// lines separated by |, with {url} replaced by the base URL. Renew and return send the unknown
    /// token TOK, so they meet a 404 lease-not-found answer rather than the 403 refusal.
    /// </summary>
    [Theory]
    [InlineData("--acquire-floating", 19, "Error [403 Forbidden] received from: {url}/v1/license/floating|[403 Forbidden: Refused by local stand-in]|Could not acquire floating lease.")]
    [InlineData("--renew-floating TOK", 20, "Error [404 Not Found] received from: {url}/v1/license/floating/TOK|Could not renew floating lease.")]
    [InlineData("--return-floating TOK", 21, "Error [404 Not Found] received from: {url}/v1/license/floating/TOK|Could not return floating lease.")]
    [InlineData("--borrow-license 3", 32, "Error [403 Forbidden] received from: {url}/v1/license/borrow|License borrow is not allowed.|Please contact your administrator for more details.")]
    [InlineData("--return-borrow TOK", 21, "Error [404 Not Found] received from: {url}/v1/license/borrow/TOK|Failed to return borrow lease: Lease token not found.")]
    [InlineData("--showRemoteEntitlements --accessToken T", 18, "Error [403 Forbidden] received from: {url}/v1/activation/entitlements/license|Could not get entitlements.")]
    [InlineData("--activateSession --organization O --accessToken T", 29, "Activating licensing session for org O|Error [403 Forbidden] received from: {url}/v1/activation/session|Could not activate license session.")]
    [InlineData("--destroySession --sessionId S --accessToken T", 30, "Error [404 Not Found] received from: {url}/v1/activation/session/S|Failed to destroy session S")]
    [InlineData("--syncEntitlements", 13, "")]
    public async Task EachJobIsRefusedByTheLicensingServer(string args, int exitCode, string expectedLines)
    {
        using var client = new ClientProcess(m_StandIn.ServicesConfig);

        // Splitting on single spaces means no argument in a row can itself contain a space.
        var outcome = await client.RunAsync(args.Split(' '));

        Assert.Equal(exitCode, outcome.ExitCode);
        // An empty expectation splits into nothing, so the syncEntitlements row checks only its
        // exit code, 13.
        foreach (var line in expectedLines.Split('|', StringSplitOptions.RemoveEmptyEntries))
        {
            Assert.Contains(line.Replace("{url}", m_StandIn.BaseUrl), outcome.Output);
        }
    }

    [Theory]
    [InlineData("--borrow-license 0", 1, "Usage: please specify a positive value for the number of days")]
    [InlineData("--activateSession --accessToken T", 3, "Usage: missing organization argument")]
    public async Task UsageErrorsExitBeforeAnyRequest(string args, int exitCode, string expected)
    {
        using var client = new ClientProcess(m_StandIn.ServicesConfig);

        var outcome = await client.RunAsync(args.Split(' '));

        Assert.Equal(exitCode, outcome.ExitCode);
        Assert.Contains(expected, outcome.Output);
        // The absence of any error line naming a URL shows the client never reached a request.
        Assert.DoesNotContain("received from", outcome.Output);
    }

    [Theory]
    [InlineData("--acquire-floating", 8)]
    [InlineData("--syncEntitlements", 6)]
    public async Task WithoutALicensingServiceUrlTheInitializationErrorIsPrinted(string args, int exitCode)
    {
        // Without an argument, ClientProcess points only the config download at closed port 9 and
        // sets no licensing URL, so the commands stop at initialization with their own exit codes,
        // 8 and 6.
        using var client = new ClientProcess();

        var outcome = await client.RunAsync(args);

        Assert.Equal(exitCode, outcome.ExitCode);
        Assert.Contains(k_InitializationError, outcome.Output);
    }

    [Fact]
    public async Task TheAccessTokenIsSentAsABearerHeader()
    {
        using var server = new LoopbackServer(_ => (403, "application/problem+json", "{\"title\":\"Forbidden\",\"status\":403}"));
        using var client = new ClientProcess(RemoteStandIn.ServicesConfigFor(server.BaseUrl.TrimEnd('/')));

        var outcome = await client.RunAsync("--showRemoteEntitlements", "--accessToken", "T");

        Assert.Equal(18, outcome.ExitCode);
        var request = Assert.Single(server.Requests, r => r.PathAndQuery == "/v1/activation/entitlements/license");
        // The token given with --accessToken arrives unchanged after the Bearer scheme.
        Assert.Equal("Bearer T", request.Authorization);
    }

    [Fact]
    public async Task SyncWritesTheLicenceFilesOfTheAnswerIntoTheLicenceFolder()
    {
        const string license = "<?xml version=\"1.0\" encoding=\"utf-8\"?><License>lease-1</License>";
        // The sync answer maps each lease id to its licence XML; the quotes inside the XML are
        // escaped to keep the JSON valid.
        using var server = new LoopbackServer(r => r.PathAndQuery.StartsWith("/v2/license/sync")
            ? (200, "application/json", "{\"lease-1\": \"" + license.Replace("\"", "\\\"") + "\"}")
            : (404, "application/problem+json", "{\"status\":404}"));
        using var client = new ClientProcess(RemoteStandIn.ServicesConfigFor(server.BaseUrl.TrimEnd('/')));

        var outcome = await client.RunAsync("--syncEntitlements", "-p", "QuabeviaIndustrialEditor");

        Assert.Equal(0, outcome.ExitCode);
        var request = Assert.Single(server.Requests, r => r.Method == "POST");
        // The product given with -p goes into the productType query parameter.
        Assert.Equal("/v2/license/sync?productType=QuabeviaIndustrialEditor", request.PathAndQuery);
        Assert.Contains($"\"EnvironmentUser\":\"{Environment.UserName}\"", request.Body);
        // The licence is written under the temporary HOME as <lease id>.xml, with the XML text
        // unchanged.
        Assert.Equal(license, File.ReadAllText(Path.Combine(client.Home, ".local", "share", "Quabevia", "licenses", "lease-1.xml")));
    }
}
