/*
 * Starts the client DLL through `dotnet` in a child process whose HOME is the client's test
 * folder. Its stdout and stderr lines go into one buffer, and a line that begins with the
 * waiting-for-clients text signals that it is ready. StartAsync races that signal against process
 * exit and a 30-second delay. Any other winner disposes the server and throws with the captured
 * output. Both reader events and Output share the buffer, so every access locks it.
 */
using System.Diagnostics;
using System.Text;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// The client started as a pipe server (no job option) in a child process, with the HOME and
/// environment of a <see cref="ClientProcess"/>: StartAsync returns once the server prints that it
/// waits for clients; disposing kills it if it is still running.
/// </summary>
public sealed class PipeServerProcess : IDisposable
{
    /// <summary>
    /// The path is resolved next to the test assembly, so the client DLL must sit in the test
    /// output folder.
    /// </summary>
    static readonly string ClientDll = Path.Combine(AppContext.BaseDirectory, "Quabevia.Licensing.Client.dll");

    readonly Process m_Process;
    readonly StringBuilder m_Output = new();
    /// <summary>
    /// This keeps StartAsync's continuation off the reader thread that calls TrySetResult inside
    /// OnLine.
    /// </summary>
    readonly TaskCompletionSource m_Waiting = new(TaskCreationOptions.RunContinuationsAsynchronously);

    PipeServerProcess(ClientProcess client, string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = client.Home,
        };
        startInfo.ArgumentList.Add(ClientDll);
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        startInfo.Environment["HOME"] = client.Home;
        // With these unset, lookups that follow the XDG base-directory convention fall back to
        // paths under HOME.
        foreach (var name in new[] { "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME" })
        {
            startInfo.Environment.Remove(name);
        }
        startInfo.Environment["TestingEnvironment"] = "1";
        startInfo.Environment["NO_PROXY"] = "127.0.0.1,localhost";

        m_Process = new Process { StartInfo = startInfo };
        m_Process.OutputDataReceived += (_, e) => OnLine(e.Data);
        m_Process.ErrorDataReceived += (_, e) => OnLine(e.Data);
        m_Process.Start();
        // No data events fire until these calls, and they are only valid after Start.
        m_Process.BeginOutputReadLine();
        m_Process.BeginErrorReadLine();
    }

    void OnLine(string line)
    {
        // A null line marks the end of that stream.
        if (line == null)
        {
            return;
        }
        lock (m_Output)
        {
            m_Output.AppendLine(line);
        }
        if (line.StartsWith("Waiting for clients to connect on "))
        {
            // TrySetResult ignores repeats, so printing the line twice is harmless.
            m_Waiting.TrySetResult();
        }
    }

    public string Output
    {
        get { lock (m_Output) return m_Output.ToString(); }
    }

    public bool HasExited => m_Process.HasExited;

    public static async Task<PipeServerProcess> StartAsync(ClientProcess client, params string[] args)
    {
        var server = new PipeServerProcess(client, args);
        // This is taken before awaiting, so a server that exits at once ends the race early
        // instead of waiting 30 seconds.
        var exited = server.m_Process.WaitForExitAsync();
        var first = await Task.WhenAny(server.m_Waiting.Task, exited, Task.Delay(TimeSpan.FromSeconds(30)));
        if (first != server.m_Waiting.Task)
        {
            server.Dispose();
            throw new InvalidOperationException("The pipe server did not start:\n" + server.Output);
        }
        return server;
    }

    /// <summary>The exit code, or null when the server is still running after timeout.</summary>
    public async Task<int?> WaitForExitAsync(TimeSpan timeout)
    {
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            await m_Process.WaitForExitAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            // Cancelling only stops the wait; the process keeps running until Dispose kills it.
            return null;
        }
        return m_Process.ExitCode;
    }

    public void Dispose()
    {
        if (!m_Process.HasExited)
        {
            // This also kills any child processes, and WaitForExit makes sure they are gone before
            // the handle is released.
            m_Process.Kill(entireProcessTree: true);
            m_Process.WaitForExit();
        }
        m_Process.Dispose();
    }
}
