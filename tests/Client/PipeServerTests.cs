using System.Net;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Stubs.Editor;
using Quabevia.Licensing.Stubs.RemoteServices;
using Quabevia.Licensing.Tests.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// The client as the default job starts it (a pipe server in a child process), and the editor
/// stand-in on its pipe.
/// </summary>
public class PipeServerTests
{
    static readonly TimeSpan k_Timeout = TimeSpan.FromSeconds(20);

    static string NewPipeName() => "test-" + Guid.NewGuid().ToString("N")[..12];

    static async Task<List<JObject>> Exchange(string pipe, params string[] messages) =>
        (await Editor.Exchange(pipe, messages, k_Timeout)).Select(JObject.Parse).ToList();

    /// <summary>
    /// One editor session: the handshake, an entitlements request that a refused (unsigned) licence
    /// cannot grant, and the three error replies; when the editor
    /// disconnects, the server shuts down by itself.
    /// </summary>
    [Fact]
    public async Task AnEditorSessionIsAnsweredAndTheServerShutsDownWhenItLeaves()
    {
        using var client = new ClientProcess();
        var licenses = Directory.CreateDirectory(Path.Combine(client.Home, ".local", "share", "Quabevia", "licenses")).FullName;
        SignatureTests.Document("license").Save(Path.Combine(licenses, "refused.xml"));
        var pipe = NewPipeName();
        using var server = await PipeServerProcess.StartAsync(client, "--namedPipe", pipe);

        var replies = await Exchange(pipe,
            "{\"MessageType\":\"HandshakeRequest\",\"Id\":\"1\",\"ProtocolVersion\":\"1.13\",\"UserAgent\":\"editor/1.0\"}",
            "{\"MessageType\":\"EntitlementsRequest\",\"Id\":\"2\",\"Entitlements\":[\"" + EditorEntitlements.UseEditor + "\",\"com.example.other\"]}",
            "{\"MessageType\":\"NoSuchRequest\",\"Id\":\"3\"}",
            "{not json",
            "{\"MessageType\":\"\",\"Id\":\"5\"}");

        var handshake = replies[0];
        Assert.Equal(("HandshakeResponse", "1", 200), ((string)handshake["MessageType"], (string)handshake["Id"], (int)handshake["ResponseCode"]));
        Assert.Matches("^[0-9a-f]{32}$", (string)handshake["SessionId"]);
        Assert.Equal(Environment.UserName, (string)handshake["Context"]["EnvironmentUser"]);
        Assert.False(string.IsNullOrEmpty((string)handshake["MachineId"]));
        var entitlements = replies[1];
        Assert.Equal(("EntitlementsResponse", 200), ((string)entitlements["MessageType"], (int)entitlements["ResponseCode"]));
        Assert.Equal(new[] { EditorEntitlements.UseEditor, "com.example.other" }, ((JObject)entitlements["Entitlements"]).Properties().Select(p => p.Name));
        Assert.All(((JObject)entitlements["Entitlements"]).Properties(), p => Assert.Equal(JTokenType.Null, p.Value.Type));
        Assert.Equal(new[] { 501, 415, 400 }, replies.Skip(2).Select(r => (int)r["ResponseCode"]));
        Assert.All(replies.Skip(2), r => Assert.Equal("ApiErrorResponse", (string)r["MessageType"]));

        Assert.Equal(0, await server.WaitForExitAsync(k_Timeout));
        Assert.Contains("Shut down.", server.Output);
    }

    /// <summary>
    /// A second server on the same pipe name is refused (34), and with --disable-auto-shutdown the
    /// first keeps serving after its editor has left.
    /// </summary>
    [Fact]
    public async Task ASecondServerIsRefusedAndAutoShutdownCanBeDisabled()
    {
        using var client = new ClientProcess();
        var pipe = NewPipeName();
        using var server = await PipeServerProcess.StartAsync(client, "--namedPipe", pipe, "--disable-auto-shutdown");

        var second = await client.RunAsync("--namedPipe", pipe);
        await Exchange(pipe, "{\"MessageType\":\"HandshakeRequest\",\"Id\":\"1\",\"ProtocolVersion\":\"1.13\",\"UserAgent\":\"editor/1.0\"}");

        Assert.Equal(34, second.ExitCode);
        Assert.Contains($"Failed to acquire global mutex {pipe}.\nAnother instance of Quabevia.Licensing.Client is already running.", second.Output.Replace("\r", ""));
        Assert.Null(await server.WaitForExitAsync(TimeSpan.FromSeconds(2)));
        var again = await Exchange(pipe, "{\"MessageType\":\"HandshakeRequest\",\"Id\":\"2\",\"ProtocolVersion\":\"1.13\",\"UserAgent\":\"editor/1.0\"}");
        Assert.Equal("HandshakeResponse", (string)again[0]["MessageType"]);
    }

    /// <summary>
    /// With floating licensing enabled against the licensing stand-in, which refuses every lease:
    /// the handshake still succeeds and reports the refused lease, borrowing reports the server's
    /// refusal, and so does the borrow feature status.
    /// </summary>
    [Fact]
    public async Task TheOrchestratorReportsTheRefusedFloatingLeases()
    {
        var port = Loopback.FreePort();
        var data = Directory.CreateTempSubdirectory("standin-").FullName;
        using var standIn = StandIn.Start(data, port);
        using var client = new ClientProcess($"{{\"servicesConfigBaseUrl\": \"http://127.0.0.1:9/\", \"licensingServiceBaseUrl\": \"http://127.0.0.1:{port}\", \"licensingServiceTimeoutSec\": 10}}");
        var pipe = NewPipeName();
        using var server = await PipeServerProcess.StartAsync(client, "--namedPipe", pipe);

        var replies = await Exchange(pipe,
            "{\"MessageType\":\"HandshakeRequest\",\"Id\":\"1\",\"ProtocolVersion\":\"1.13\",\"UserAgent\":\"editor/1.0\"}",
            "{\"MessageType\":\"BorrowLicenseRequest\",\"Id\":\"2\",\"Days\":3}",
            "{\"MessageType\":\"FeatureStatusRequest\",\"Id\":\"3\",\"Feature\":\"Borrow\"}");

        Assert.Equal((200, "Failed to acquire floating lease"), ((int)replies[0]["ResponseCode"], (string)replies[0]["ResponseStatus"]));
        Assert.All(replies.Skip(1), r => Assert.Equal((403, "License borrow is not allowed."), ((int)r["ResponseCode"], (string)r["ResponseStatus"])));
        Assert.Equal(0, await server.WaitForExitAsync(k_Timeout));
    }
}
