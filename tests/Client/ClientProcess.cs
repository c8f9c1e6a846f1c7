using System.Diagnostics;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// Runs the built client (Quabevia.Licensing.Client.dll, copied next to the tests) as a child
/// process. HOME is a fresh temp folder (XDG_* removed, so the user folders follow it), analytics
/// is off (TestingEnvironment), and the user services config points the remote config download at
/// a closed loopback port, so no run leaves the machine.
/// </summary>
public sealed class ClientProcess : IDisposable
{
    static readonly string ClientDll = Path.Combine(AppContext.BaseDirectory, "Quabevia.Licensing.Client.dll");

    public string Home { get; } = Directory.CreateTempSubdirectory("client-home-").FullName;

    /// <summary>The user services config the client reads (Linux layout under HOME).</summary>
    public string UserServicesConfigurationFile => Path.Combine(Home, ".local", "share", "Quabevia", "config", "services-config.json");

    public ClientProcess(string userServicesConfig = "{\"servicesConfigBaseUrl\": \"http://127.0.0.1:9/\"}")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(UserServicesConfigurationFile));
        File.WriteAllText(UserServicesConfigurationFile, userServicesConfig);
    }

    public record Outcome(int ExitCode, string Output, string Error);

    public async Task<Outcome> RunAsync(params string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = Home,
        };
        startInfo.ArgumentList.Add(ClientDll);
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        startInfo.Environment["HOME"] = Home;
        foreach (var name in new[] { "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME" })
        {
            startInfo.Environment.Remove(name);
        }
        startInfo.Environment["TestingEnvironment"] = "1";

        using var process = Process.Start(startInfo)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        try
        {
            await process.WaitForExitAsync(timeout.Token);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw new TimeoutException($"The client did not exit within 60 s: {string.Join(' ', args)}");
        }
        return new Outcome(process.ExitCode, await output, await error);
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(Home, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}
