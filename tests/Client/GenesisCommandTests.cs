/*
 * Runs the client program in its own process through ClientProcess for each cloud licensing
 * command and credential form, with every remote service pointed at the RemoteStandIn fixture.
 * Each test checks the exit code and the exact text printed. Run joins the command and credentials
 * into one argument list and strips carriage returns, so the expected strings can use bare
 * newlines. The usage cases pass no credentials, so the program's own argument checks produce the
 * output being compared.
 */
using System.Net;
using System.Text.RegularExpressions;
using Quabevia.Licensing.Stubs.RemoteServices;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// The cloud licensing commands (GenesisLicensingCommandExecutor) through the program's start,
/// against the remote stand-in, which refuses every licence call and signs users in.
/// </summary>
public class GenesisCommandTests : IClassFixture<RemoteStandIn>
{
    /// <summary>The user services config pointing every remote service at baseUrl (no trailing slash).</summary>
    internal static string ServicesConfig(string baseUrl) => $$"""
        {
          "servicesConfigBaseUrl": "{{baseUrl}}/config",
          "core": "{{baseUrl}}/core",
          "license": "{{baseUrl}}/license",
          "activation": "{{baseUrl}}/activation",
          "identity": "{{baseUrl}}/identity",
          "GenesisAuthentification": { "Url": "{{baseUrl}}/core/api/login", "ClientId": "local", "ClientSecret": "local" },
          "licensingDisableAnalytics": true,
          "enableProxyAutoconfig": false
        }
        """;

    /// <summary>
    /// Detail text of RemoteStandIn's licence refusals. Several assertions embed it verbatim inside
    /// larger output blocks, so a change to it breaks them all.
    /// </summary>
    const string Refused = "Forbidden: Refused by local stand-in";
    const string UlfRefused = "Activation refused by local stand-in (403)";
    readonly RemoteStandIn m_StandIn;

    public GenesisCommandTests(RemoteStandIn standIn) => m_StandIn = standIn;

    /// <summary>
    /// The two credential forms that every credentialed command accepts. Only the update-license
    /// test reads it as MemberData; two other tests repeat the same strings in a loop.
    /// </summary>
    public static TheoryData<string> Credentials => new() { "--accessToken T", "--username U --password P" };

    /// <summary>
    /// Each call builds and disposes a new ClientProcess, so no state carries over between runs.
    /// RemoveEmptyEntries keeps an empty credentials string from adding an empty argument. For
    /// example, "--show-seats --organization O" plus "--username U --password P" gives six
    /// arguments.
    /// </summary>
    async Task<ClientProcess.Outcome> Run(string command, string credentials)
    {
        using var client = new ClientProcess(ServicesConfig(m_StandIn.BaseUrl));
        var outcome = await client.RunAsync((command + " " + credentials).Split(' ', StringSplitOptions.RemoveEmptyEntries));
        // `with` returns a copy of the record with only Output replaced, turning "\r\n" into "\n".
        return outcome with { Output = outcome.Output.Replace("\r", "") };
    }

    [Theory]
    [MemberData(nameof(Credentials))]
    public async Task UpdateLicensePrintsTheRefusalAndExitsWith15(string credentials)
    {
        var outcome = await Run("--update-license", credentials);

        Assert.Equal(15, outcome.ExitCode);
        // Contains matches the whole four-line block, so the wording, the line order and the
        // status line must all stay as written.
        Assert.Contains($"Trying to update entitlement license file ...\nFailed to update license file.\nStatus: 403\nDetails: {Refused}\n", outcome.Output);
    }

    [Theory]
    [InlineData("--activate-all", "Activation")]
    [InlineData("--deactivate-all", "Deactivation")]
    public async Task ActivateAndDeactivateAllPrintTheRefusalThenTheLicenceUpdateAndExitWith15(string command, string action)
    {
        // Looping inside one case checks each command with both credential forms without a
        // separate MemberData source.
        foreach (var credentials in new[] { "--accessToken T", "--username U --password P" })
        {
            var outcome = await Run(command, credentials);

            Assert.Equal(15, outcome.ExitCode);
            // Both the refusal and the licence update's failure must appear, because the command
            // also runs the licence update after the refusal.
            Assert.Contains($"An error occured during {action}. Details:\n{Refused}\n", outcome.Output);
            Assert.Contains($"Trying to update entitlement license file ...\nFailed to update license file.\nStatus: 403\n", outcome.Output);
        }
    }

    [Theory]
    [InlineData("--show-seats", "--accessToken T")]
    [InlineData("--show-seats --organization O", "--username U --password P")]
    public async Task ShowSeatsPrintsTheRefusalAndExitsWith16(string command, string credentials)
    {
        var outcome = await Run(command, credentials);

        Assert.Equal(16, outcome.ExitCode);
        Assert.Contains($"Trying to get all seats ...\nAn error occured. Details:\n{Refused}\n", outcome.Output);
    }

    [Theory]
    [InlineData("--activate-ulf", "--accessToken T")]
    [InlineData("--activate-ulf --serial AB-CD-EF", "--username U --password P")]
    public async Task ActivateUlfPrintsTheRefusalAndExitsWith26(string command, string credentials)
    {
        var outcome = await Run(command, credentials);

        Assert.Equal(26, outcome.ExitCode);
        Assert.Contains($"An error occured while trying to activate the ULF license. {UlfRefused}", outcome.Output);
    }

    [Theory]
    [InlineData("--update-ulf", 27, "update")]
    [InlineData("--return-ulf", 28, "return")]
    public async Task UpdateAndReturnUlfWithoutAUlfOnTheMachineExitWithTheirCode(string command, int exitCode, string action)
    {
        foreach (var credentials in new[] { "--accessToken T", "--username U --password P" })
        {
            var outcome = await Run(command, credentials);

            Assert.Equal(exitCode, outcome.ExitCode);
            // The missing file's full path depends on the client's home folder, so the message is
            // checked in two pieces around it.
            Assert.Contains($"An error occured while trying to {action} the ULF license. Ulf license file not found (", outcome.Output);
            Assert.Contains("Quabevia_lic.ulf) (1404)", outcome.Output);
        }
    }

    [Fact]
    public async Task GetAccessTokenPrintsTheTokenAlone()
    {
        var outcome = await Run("--get-access-token", "--username U --password P");

        Assert.Equal(0, outcome.ExitCode);
        // Trim drops the trailing newline. The anchored pattern then requires the output to be
        // exactly 48 lowercase hex characters with nothing else printed.
        Assert.Matches(new Regex("^[0-9a-f]{48}$"), outcome.Output.Trim());
    }

    [Theory]
    [InlineData("--update-license", 2, "Usage: --update-license should be used with --accessToken or --username and --password")]
    [InlineData("--activate-all", 2, "Usage: --activate-all should be used with --accessToken or --username and --password")]
    [InlineData("--deactivate-all --username U", 2, "Usage: --deactivate-all should be used with --accessToken or --username and --password")]
    [InlineData("--show-seats --password P", 2, "Usage: --show-seats should be used with --accessToken or --username and --password")]
    [InlineData("--activate-ulf --serial S", 2, "Usage: --activate-ulf should be used with --accessToken or --username and --password")]
    [InlineData("--update-ulf", 2, "Usage: --update-ulf should be used with --accessToken or --username and --password")]
    [InlineData("--activate-all --deactivate-all --accessToken T", 1, "--activate-all and --deactivate-all cannot be used together.")]
    [InlineData("--get-access-token --username U", 24, "Usage: --username and --password must be specified.")]
    public async Task UsageErrorsPrintTheUsageAndExitWithTheirCode(string command, int exitCode, string usage)
    {
        // No credentials are added. Any partial credentials a case needs, such as "--username U"
        // alone, are written into its command string.
        var outcome = await Run(command, "");

        Assert.Equal(exitCode, outcome.ExitCode);
        // StartsWith requires the usage line to be the first thing printed, not just present
        // somewhere.
        Assert.StartsWith(usage, outcome.Output);
    }
}
