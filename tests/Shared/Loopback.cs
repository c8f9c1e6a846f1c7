using System.Net;
using System.Net.Sockets;

namespace Quabevia.Licensing.Tests;

public static class Loopback
{
    /// <summary>A loopback port that was free a moment ago (HttpListener cannot pick one itself).</summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
