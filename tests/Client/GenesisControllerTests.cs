/*
 * Builds the pipe server's services inside the test process, decodes JSON requests with the
 * program's own serializer, and hands each to the controller that IControllerMapper picks for its
 * MessageType. The serialized replies are then parsed and checked. WithServerServices points HOME
 * at a temp folder holding a services config for RemoteStandIn and clears the XDG variables, then
 * restores them all afterwards. Because the process environment changes, the class sits in
 * ProcessHomeCollection. Every run first sends an AccessTokenRequest that must answer 200.
 * GenesisPipeTests instead starts the server as a process and talks to it over a named pipe.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Client;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>Tests that set the process's HOME run alone.</summary>
[CollectionDefinition(nameof(ProcessHomeCollection), DisableParallelization = true)]
public class ProcessHomeCollection
{
}

/// <summary>
/// The cloud licensing pipe requests, each handled by the controller the server's mapper
/// (DependencyInjection.AddMultiClientPipeServer) builds from the program's own services, after
/// the editor's access token, against the remote stand-in.
/// </summary>
[Collection(nameof(ProcessHomeCollection))]
public class GenesisControllerTests : IClassFixture<RemoteStandIn>
{
    const string Refused = "Forbidden: Refused by local stand-in";
    readonly RemoteStandIn m_StandIn;

    public GenesisControllerTests(RemoteStandIn standIn) => m_StandIn = standIn;

    /// <summary>
    /// Every case except the last carries a refusal from RemoteStandIn. The last case's empty
    /// Serial is answered 400 with the request-parameter message instead.
    /// </summary>
    [Theory]
    [InlineData("{\"MessageType\":\"GetSeatsRequest\",\"orgId\":\"o1\"}", 403, Refused)]
    [InlineData("{\"MessageType\":\"ActivationManagementRequest\",\"Activate\":{\"All\":true}}", 403, Refused)]
    [InlineData("{\"MessageType\":\"ULFActivationRequest\",\"Serial\":\"AB-CD-EF\"}", 403, "Activation refused by local stand-in")]
    [InlineData("{\"MessageType\":\"UpdateLicenseRequest\",\"LicenseTypes\":[\"GenesisEntitlement\"]}", 403, "Unable to update genesisentitlement license: " + Refused)]
    [InlineData("{\"MessageType\":\"SerialNumberValidationRequest\",\"Serial\":\"AB-CD-EF\"}", 403, "Activation refused by local stand-in")]
    [InlineData("{\"MessageType\":\"SerialNumberValidationRequest\",\"Serial\":\"\"}", 400, "Request parameter 'Serial' cannot be null or empty.")]
    public void RequestsAreAnsweredWithTheCodeOfTheRefusal(string request, int code, string status)
    {
        // The delegate receives Handle; each case sends one request and returns its parsed reply.
        var reply = WithServerServices(handle => handle(request));

        Assert.Equal(code, (int)reply["ResponseCode"]);
        Assert.Equal(status, (string)reply["ResponseStatus"]);
        // IsValid and Results appear only on some response types, so each is checked only when
        // present. A refused reply must not claim validity or carry results.
        if (reply["IsValid"] != null)
            Assert.False((bool)reply["IsValid"]);
        if (reply["Results"] != null)
            Assert.Empty(reply["Results"]);
    }

    [Fact]
    public void UpdateLicenseV2ReportsEachLicenceType()
    {
        var reply = WithServerServices(handle => handle("{\"MessageType\":\"UpdateLicenseRequestV2\"}"));

        Assert.Equal(207, (int)reply["ResponseCode"]);
        // Results are keyed by Id into (StatusCode, Message) pairs. ToDictionary throws if two
        // results share an Id, so each licence type must appear once.
        var results = reply["Results"].ToDictionary(r => (string)r["Id"], r => ((int)r["StatusCode"], (string)r["Message"]));
        // A V2 request with no LicenseTypes reports ulf, genesisentitlement and floating
        // separately under an overall 207. Only the floating entry's code is pinned, not its
        // message.
        Assert.Equal((1404, "No ULF license found."), results["ulf"]);
        Assert.Equal((403, Refused), results["genesisentitlement"]);
        Assert.Equal(415, results["floating"].Item1);
    }

    /// <summary>
    /// Builds the server's services (no job option) with HOME in a temp folder whose user services
    /// config points at the stand-in, sends the editor's access token, then runs the test's requests.
    /// </summary>
    JObject WithServerServices(Func<Func<string, JObject>, JObject> requests)
    {
        // A fresh temp home per run keeps the written services config from reaching other runs.
        var home = Directory.CreateTempSubdirectory("controller-home-").FullName;
        // Values are captured before any change, with null for unset variables, so the finally
        // block can put each one back.
        var saved = new[] { "HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME" }.ToDictionary(n => n, Environment.GetEnvironmentVariable);
        try
        {
            // HOME goes to the temp folder and the XDG variables are unset, so HOME alone decides
            // where the program looks. The config is written under .local/share, the XDG default
            // when XDG_DATA_HOME is unset.
            foreach (var name in saved.Keys)
                Environment.SetEnvironmentVariable(name, name == "HOME" ? home : null);
            var config = Path.Combine(home, ".local", "share", "Quabevia", "config", "services-config.json");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, GenesisCommandTests.ServicesConfig(m_StandIn.BaseUrl));

            var services = new ServiceCollection();
            // A default Options means no command-line job is selected. TextWriter.Null discards
            // anything the services print.
            DependencyInjection.ConfigureServices(services, new Options(), TextWriter.Null);
            using var provider = services.BuildServiceProvider();
            // The mapper and serializer come from the same scope, so every request in a run is
            // handled with one set of scoped services.
            using var scope = provider.CreateScope();
            var mapper = scope.ServiceProvider.GetRequiredService<IControllerMapper>();
            var serializer = scope.ServiceProvider.GetRequiredService<ISerializer>();
            // One PipeContext is shared by all requests of a run, as they would be for a single
            // pipe client.
            var pipeContext = new PipeContext();

            JObject Handle(string json)
            {
                var bytes = Encoding.UTF8.GetBytes(json);
                // The cast assumes the serializer returns a Message subtype picked from the JSON's
                // MessageType.
                var message = (Message)serializer.Deserialize(bytes, 0, bytes.Length);
                var response = mapper.GetController(message.MessageType, pipeContext).HandleRequest(message);
                // Serializing the reply and parsing it again lets the assertions read the field
                // names as they go out over the pipe.
                return JObject.Parse(Encoding.UTF8.GetString(serializer.Serialize(response)));
            }

            // The token must be accepted first. GenesisPipeTests shows a seat request sent before
            // the token is answered 401.
            Assert.Equal(200, (int)Handle("{\"MessageType\":\"AccessTokenRequest\",\"Value\":\"T\"}")["ResponseCode"]);
            return requests(Handle);
        }
        finally
        {
            // The environment is restored and the temp home deleted even when an assertion or the
            // request delegate throws.
            foreach (var (name, value) in saved)
                Environment.SetEnvironmentVariable(name, value);
            Directory.Delete(home, recursive: true);
        }
    }
}

/// <summary>The editor's cloud licensing requests through the running pipe server.</summary>
public class GenesisPipeTests : IClassFixture<RemoteStandIn>
{
    readonly RemoteStandIn m_StandIn;

    public GenesisPipeTests(RemoteStandIn standIn) => m_StandIn = standIn;

    [Fact]
    public async Task TheEditorsSeatRequestIsAnsweredWithTheRefusalAfterItsAccessToken()
    {
        using var client = new ClientProcess(GenesisCommandTests.ServicesConfig(m_StandIn.BaseUrl));
        // Twelve hex characters from a new GUID give each run its own pipe name.
        var pipe = "test-" + Guid.NewGuid().ToString("N")[..12];
        using var server = await PipeServerProcess.StartAsync(client, "--namedPipe", pipe);

        // The replies are read by position: replies[1] answers request "2" and replies[3] answers
        // request "4". The 20-second limit covers the whole exchange.
        var replies = (await Stubs.Editor.Editor.Exchange(pipe, new[]
        {
            "{\"MessageType\":\"HandshakeRequest\",\"Id\":\"1\",\"ProtocolVersion\":\"1.13\",\"UserAgent\":\"editor/1.0\"}",
            "{\"MessageType\":\"GetSeatsRequest\",\"Id\":\"2\"}",
            "{\"MessageType\":\"AccessTokenRequest\",\"Id\":\"3\",\"Value\":\"T\"}",
            "{\"MessageType\":\"GetSeatsRequest\",\"Id\":\"4\"}",
        }, TimeSpan.FromSeconds(20))).Select(JObject.Parse).ToList();

        // The seat request sent before the token is answered 401. The same request sent after it
        // reaches the cloud and gets RemoteStandIn's 403 and refusal text.
        Assert.Equal(401, (int)replies[1]["ResponseCode"]);
        Assert.Equal(("GetSeatsResponse", "4", 403, "Forbidden: Refused by local stand-in"),
            ((string)replies[3]["MessageType"], (string)replies[3]["Id"], (int)replies[3]["ResponseCode"], (string)replies[3]["ResponseStatus"]));
    }
}
