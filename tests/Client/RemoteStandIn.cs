using System.Net;
using Quabevia.Licensing.Stubs.RemoteServices;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// The remote services stand-in, started in this process on a free loopback port with a temp data
/// folder, and the user services config (for ClientProcess) that points the client at it.
/// </summary>
public sealed class RemoteStandIn : IDisposable
{
    readonly string m_DataDir = Directory.CreateTempSubdirectory("standin-").FullName;
    readonly StandIn m_StandIn;

    public string BaseUrl { get; }

    public RemoteStandIn()
    {
        var port = Loopback.FreePort();
        BaseUrl = $"http://127.0.0.1:{port}";
        m_StandIn = StandIn.Start(m_DataDir, port);
    }

    /// <summary>Every URL key of the README's services config, on this stand-in.</summary>
    public string ServicesConfig => ServicesConfigFor(BaseUrl);

    public static string ServicesConfigFor(string baseUrl) => $$"""
        {
          "servicesConfigBaseUrl": "{{baseUrl}}/config",
          "licensingServiceBaseUrl": "{{baseUrl}}",
          "licensingServiceTimeoutSec": 10,
          "core": "{{baseUrl}}/core",
          "license": "{{baseUrl}}/license",
          "activation": "{{baseUrl}}/activation",
          "identity": "{{baseUrl}}/identity",
          "GenesisAuthentification": { "Url": "{{baseUrl}}/core/api/login", "ClientId": "local", "ClientSecret": "local" },
          "packageAccessControlListBaseUrl": "{{baseUrl}}/pacl",
          "RemoteAuditPublisherEntitlementBaseUrl": "{{baseUrl}}",
          "licensingDisableAnalytics": true,
          "enableProxyAutoconfig": false
        }
        """;

    public void Dispose()
    {
        m_StandIn.Dispose();
        try
        {
            Directory.Delete(m_DataDir, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}
