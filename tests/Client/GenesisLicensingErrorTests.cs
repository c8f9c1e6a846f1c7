/*
 * Plays the cloud with a LoopbackServer whose answer function picks the status, content type and
 * body for each received request. Run starts the client program with one command, then returns the
 * outcome, the licensing requests the program made and whether the entitlement licence file still
 * exists. Config downloads are answered 404 and filtered out, so each test counts only licensing
 * calls. The tests pin when the local entitlement licence is deleted, the order of calls
 * activate-all makes, where ULF activation stops, and how seats are printed.
 */
using Quabevia.Licensing.Tests.Genesis;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// GenesisLicensingService's own rules for the cloud's answers, through the program's start, with
/// the cloud played by a loopback listener of the test.
/// </summary>
public class GenesisLicensingErrorTests
{
    const string Problem = "application/problem+json";
    /// <summary>
    /// Poll answer for the ULF flow. Its Rx value "rx-poll" is what the second ULF case expects the
    /// transaction's rx to replace.
    /// </summary>
    const string PollReply = "<Transaction><Survey><Answered>false</Answered></Survey><Rx>rx-poll</Rx></Transaction>";

    /// <summary>
    /// prepare may be null. The third tuple item is read after the program exits, so it shows
    /// whether the command removed the file.
    /// </summary>
    static async Task<(ClientProcess.Outcome Outcome, IReadOnlyList<LoopbackServer.Received> Requests, bool LicenceKept)> Run(
        Func<LoopbackServer.Received, (int, string, string)> answer, Action<ClientProcess> prepare, params string[] args)
    {
        // The remote config download is answered "not found" and left out of the requests.
        using var server = new LoopbackServer(r => r.PathAndQuery.StartsWith("/config/") ? (404, Problem, "{\"status\":404}") : answer(r));
        // The loopback base URL ends with a slash, and ServicesConfig appends "/config",
        // "/license" and so on, so the slash is trimmed first.
        using var client = new ClientProcess(GenesisCommandTests.ServicesConfig(server.BaseUrl.TrimEnd('/')));
        // Runs before the program starts, so files it writes under client.Home already exist when
        // the command reads them.
        prepare?.Invoke(client);
        var outcome = await client.RunAsync(args);
        return (outcome with { Output = outcome.Output.Replace("\r", "") }, server.Requests.Where(r => !r.PathAndQuery.StartsWith("/config/")).ToList(),
            File.Exists(EntitlementLicenseFile(client)));
    }

    /// <summary>
    /// The path under the client's home where the tests seed and look for the entitlement licence.
    /// </summary>
    static string EntitlementLicenseFile(ClientProcess client) =>
        Path.Combine(client.Home, ".local", "share", "Quabevia", "licenses", "QuabeviaEntitlementLicense.xml");

    [Theory]
    // 404005: no activation for this machine, so the local entitlement licence is deleted (exit 25).
    [InlineData(404, "{\"title\":\"Not Found\",\"detail\":\"none\",\"status\":404,\"errorCode\":404005}", 25,
        "No license activation found for this computer. Entitlement license file deleted. (QuabeviaEntitlementLicense.xml)", false)]
    // Any other problem code is passed on and the file is kept (exit 15).
    [InlineData(400, "{\"title\":\"Bad Request\",\"detail\":\"bad context\",\"status\":400,\"errorCode\":400000}", 15,
        "Failed to update license file.\nStatus: 400000\nDetails: Bad Request: bad context", true)]
    public async Task UpdateLicenseDeletesTheEntitlementLicenceOnlyWhenTheMachineHasNoActivation(int status, string problem, int exitCode, string expected, bool fileKept)
    {
        // Every request gets the same problem answer. The seeded file makes a deletion observable
        // through LicenceKept.
        var (outcome, requests, licenceKept) = await Run(_ => (status, Problem, problem), client =>
        {
            var licenceFile = EntitlementLicenseFile(client);
            Directory.CreateDirectory(Path.GetDirectoryName(licenceFile));
            File.WriteAllText(licenceFile, "<License/>");
        }, "--update-license", "--accessToken", "T");

        Assert.Equal(exitCode, outcome.ExitCode);
        Assert.Contains(expected, outcome.Output);
        Assert.Equal(fileKept, licenceKept);
        // Assert.Single also proves the failed context call is not retried.
        var request = Assert.Single(requests);
        Assert.Equal("POST /license/licenses/v1/context", request.Method + " " + request.PathAndQuery);
    }

    [Fact]
    public async Task ActivateAllExitsWithTheLicenceUpdateCodeWhenBothCallsFail()
    {
        // The PATCH for seats is refused with 403, and every other call gets the 404005 problem.
        // Exit 25, the same code update-license gives for 404005, shows that the licence update's
        // result sets the exit code, not the activation's.
        var (outcome, requests, _) = await Run(r => r.Method == "PATCH"
                ? (403, Problem, "{\"title\":\"Forbidden\",\"detail\":\"no\",\"status\":403}")
                : (404, Problem, "{\"title\":\"Not Found\",\"detail\":\"none\",\"status\":404,\"errorCode\":404005}"),
            null, "--activate-all", "--accessToken", "T");

        Assert.Equal(25, outcome.ExitCode);
        Assert.Contains("An error occured during Activation. Details:\nForbidden: no\n", outcome.Output);
        // Pins the order: the seat activation first, then the licence context update.
        Assert.Equal(new[] { "PATCH /license/licenses/v1/seats", "POST /license/licenses/v1/context" },
            requests.Select(r => r.Method + " " + r.PathAndQuery));
    }

    [Theory]
    // The transaction gives no rx: the licence is not asked for (502).
    [InlineData("{\"transaction\":{\"survey\":{\"answered\":false}}}", "rxId not found in UlfTransaction (NEW) (502)", 2)]
    // The transaction's rx replaces the poll's; a reply that is no ULF document is not saved (500).
    [InlineData("{\"transaction\":{\"rx\":\"rx-transaction\",\"survey\":{\"answered\":false}}}", "Unable to read the license XML", 3)]
    public async Task ActivateUlfStopsAtTheFirstUnusableAnswer(string transaction, string expected, int requestCount)
    {
        // The poll, the transaction and the licence fetch each get their own answer, chosen by
        // path. Anything unmatched receives text that is not a licence.
        var (outcome, requests, _) = await Run(r =>
                r.PathAndQuery.StartsWith("/license/update/poll") ? (200, "text/xml", PollReply)
                : r.PathAndQuery.StartsWith("/license/api/transactions/") ? (200, "application/json", transaction)
                : (200, "text/xml", "not a licence"),
            null, "--activate-ulf", "--serial", "AB-CD-EF", "--accessToken", "T");

        Assert.Equal(26, outcome.ExitCode);
        Assert.Contains("An error occured while trying to activate the ULF license. " + expected, outcome.Output);
        // Two requests means the flow stopped at the transaction. Three means it went on to fetch
        // the licence. In both cases the second request carries the serial in its JSON body.
        Assert.Equal(requestCount, requests.Count);
        Assert.Contains("\"serial_number\":\"AB-CD-EF\"", requests[1].Body);
        // The licence fetch's query ends with the transaction's rx, so "rx-poll" from PollReply
        // was replaced.
        if (requestCount == 3)
            Assert.EndsWith("&RX=rx-transaction", requests[2].PathAndQuery);
    }

    [Fact]
    public async Task ShowSeatsListsTheSeatsOfEachOrganization()
    {
        // Two seats of organization o1; the second has 0 activations left.
        const string seats = """
            {"seats":[
              {"seatId":"s1","subscriptionName":"Pro","organizationId":"o1","organizationName":"Org One","endDate":"2030-01-15T12:00:00Z","activationsLeft":2},
              {"seatId":"s2","subscriptionName":"Plus","organizationId":"o1","organizationName":"Org One","endDate":"2030-01-15T12:00:00Z","activationsLeft":0}]}
            """;
        var (outcome, requests, _) = await Run(_ => (200, "application/json", seats), null,
            "--show-seats", "--organization", "o1", "--accessToken", "T");

        Assert.Equal(0, outcome.ExitCode);
        // Each organization line is followed by seat lines indented one tab and details indented
        // two. The date text after "Valid until " is left unchecked.
        Assert.Contains("Org One (o1)\n\tPro (s1)\n\t\tValid until ", outcome.Output);
        // The "Plus (s2)" line must directly follow the first seat's activations line.
        Assert.Contains("\t\tActivations: 2 left (not activated on this machine)\n\tPlus (s2)\n", outcome.Output);
        var request = Assert.Single(requests);
        // "--organization o1" becomes the orgId query parameter of a single GET.
        Assert.Equal("GET /license/licenses/v1/seats?orgId=o1", request.Method + " " + request.PathAndQuery);
    }
}
