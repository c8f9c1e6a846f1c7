/*
 * Starts a StandIn remote service on a free loopback port, a client process whose services config
 * points at it, and a pipe server on a random pipe name. The test then waits until the client has
 * cached the remote services config, and only then talks to the server. It sends fourteen requests
 * in one exchange, as the editor would, and checks that the replies come back in order with the
 * expected codes and status texts. It then waits for the audit file the StandIn writes and checks
 * the single posted batch. WaitFor polls up to 100 times at 100 ms and returns quietly if the
 * condition never holds, so the assertions that follow report any failure.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Stubs.Editor;
using Quabevia.Licensing.Stubs.RemoteServices;
using Xunit;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

/// <summary>
/// The licence-state requests sent by the editor stand-in to the pipe server, with floating
/// licensing, the cloud API, the config endpoint and the audit on the remote stand-in (whose
/// licence servers refuse everything, and no licence file is present).
/// </summary>
public class LicenseStatePipeTests
{
    [Fact]
    public async Task EachRequestGetsTheReplyCodeItsChainComputesAndTheEntitlementsRequestIsAudited()
    {
        // The port is chosen before the StandIn starts; the same number builds the URL the client
        // is given.
        var port = Loopback.FreePort();
        var data = Directory.CreateTempSubdirectory("standin-").FullName;
        Directory.CreateDirectory(Path.Combine(data, "config"));
        File.WriteAllText(Path.Combine(data, "config", "production.json"), "{\"RemoteAuditPublisherMaxBatchSize\": 1}");
        using var standIn = StandIn.Start(data, port);
        using var client = new ClientProcess(RemoteStandIn.ServicesConfigFor($"http://127.0.0.1:{port}"));
        // The "N" format gives 32 hex digits without dashes; the first 12 make the pipe name
        // unique per run while keeping it short.
        var pipe = "test-" + Guid.NewGuid().ToString("N")[..12];
        using var server = await PipeServerProcess.StartAsync(client, "--namedPipe", pipe);
        var cachedConfig = Path.Combine(client.Home, ".local", "share", "Quabevia", "config", "remote", "services-config.production.json");
        // The EntitlementsRequest must not be sent before the client has the remote config, or the
        // batch size of one would not yet apply to its audit.
        await WaitFor(() => File.Exists(cachedConfig));

        // Each reply string is parsed into a JObject so fields can be read by name and replies
        // indexed by position.
        var replies = (await Editor.Exchange(pipe, [
            "{\"MessageType\":\"HandshakeRequest\",\"Id\":\"1\",\"ProtocolVersion\":\"1.13\",\"UserAgent\":\"editor/1.0\"}",
            "{\"MessageType\":\"ProductNameRequest\",\"Id\":\"2\",\"Value\":\"My Product\"}",
            "{\"MessageType\":\"ProductNameRequest\",\"Id\":\"3\",\"Value\":\"\"}",
            "{\"MessageType\":\"BorrowLicenseRequest\",\"Id\":\"4\",\"Days\":0}",
            "{\"MessageType\":\"ReturnBorrowRequest\",\"Id\":\"5\"}",
            "{\"MessageType\":\"ReturnBorrowRequest\",\"Id\":\"6\",\"LeaseToken\":\"unknown\"}",
            "{\"MessageType\":\"AccessTokenRequest\",\"Id\":\"7\",\"Value\":\"token\",\"Expiration\":1893456000}",
            "{\"MessageType\":\"AccessTokenRequest\",\"Id\":\"8\",\"Value\":\"\"}",
            "{\"MessageType\":\"EntitlementDetailsRequest\",\"Id\":\"9\"}",
            "{\"MessageType\":\"EntitlementGroupsDetailsRequest\",\"Id\":\"10\"}",
            "{\"MessageType\":\"ReturnEntitlementGroupRequest\",\"Id\":\"11\",\"EntitlementGroupIds\":[\"g1\"]}",
            "{\"MessageType\":\"ReturnEntitlementGroupRequestV2\",\"Id\":\"12\",\"EntitlementGroupIds\":[\"g1\",\"g2\"]}",
            "{\"MessageType\":\"EntitlementsRequest\",\"Id\":\"13\",\"Entitlements\":[\"quabevia.editor\"]}",
            "{\"MessageType\":\"ReturnLicenseRequest\",\"Id\":\"14\"}",
        ], TimeSpan.FromSeconds(30))).Select(JObject.Parse).ToList();

        // The handshake reply's SessionId is reused below to check the ReturnLicense status text
        // and the audited session.
        var sessionId = (string)replies[0]["SessionId"];
        // Ids 1 to 14 in send order show that each request got exactly one reply, matched in
        // order.
        Assert.Equal(Enumerable.Range(1, 14).Select(i => i.ToString()), replies.Select(r => (string)r["Id"]));
        // Trace: "My Product" gets 412 and the empty name 200; Days 0 gets 400; no LeaseToken gets
        // 400 and an unknown one 404; both access tokens get 200; the empty detail lists get 200;
        // both group returns get 207; the entitlements request gets 200; ReturnLicense gets 502.
        Assert.Equal([200, 412, 200, 400, 400, 404, 200, 200, 200, 200, 207, 207, 200, 502], replies.Select(r => (int)r["ResponseCode"]));
        Assert.Equal("Cannot borrow license for 0 days. Must be a valid number over 0.", (string)replies[3]["ResponseStatus"]);
        Assert.Equal("Request parameter 'LeaseToken' cannot be null or white space.", (string)replies[4]["ResponseStatus"]);
        Assert.Equal("Lease token not found.", (string)replies[5]["ResponseStatus"]);
        Assert.Empty((JArray)replies[8]["EntitlementDetails"]);
        Assert.Empty((JArray)replies[9]["EntitlementGroupsDetails"]);
        // The V1 reply names its list ReturnEntitlementGroupResults with EntitlementGroupId,
        // StatusCode and Message; V2 (next assertion) uses Results with Id and StatusCode.
        Assert.Equal(("g1", 404, "Entitlement group not found."), ((string)replies[10]["ReturnEntitlementGroupResults"][0]["EntitlementGroupId"],
            (int)replies[10]["ReturnEntitlementGroupResults"][0]["StatusCode"], (string)replies[10]["ReturnEntitlementGroupResults"][0]["Message"]));
        Assert.Equal([("g1", 404), ("g2", 404)], replies[11]["Results"].Select(r => ((string)r["Id"], (int)r["StatusCode"])));
        Assert.Equal($"Did not return license for sessionId: {sessionId}. Other Editor(s) may be using the current license.", (string)replies[13]["ResponseStatus"]);

        // The remote config (batches of one) is in use: the request's audit is posted at once.
        var audit = Path.Combine(data, "audit.jsonl");
        await WaitFor(() => File.Exists(audit));
        // Single() fails if the file holds more than one line, so exactly one batch must have been
        // posted.
        var batch = JObject.Parse(File.ReadAllLines(audit).Single());
        // HasBeenGranted is false because nothing grants the entitlement: there is no licence file
        // and the licence servers refuse every request.
        Assert.Equal(("quabevia.editor", false, sessionId), ((string)batch["Audits"][0]["Entitlement"], (bool)batch["Audits"][0]["HasBeenGranted"], (string)batch["Audits"][0]["SessionId"]));
        Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(cachedConfig))["RemoteAuditPublisherMaxBatchSize"]);
    }

    static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
    }
}
