// A stand-in for the editor that talks to the licensing client's named-pipe server, and no more:
//   Editor [--pipe NAME] [--listen-notifications SECONDS] [--stay SECONDS] 'JSON1' 'JSON2' ...
// It sends each JSON argument as given (so broken JSON or unknown types can be sent on purpose) as
// one frame with part 004's framing and its serializer's encoding, and prints each reply frame on
// one line. --listen-notifications also connects to NAME-notifications and prints each frame as
// "notification: JSON" for SECONDS; --stay keeps the request pipe open SECONDS after the last reply.
// Exit codes: 0 done, 1 bad command line, 2 cannot connect, 3 no reply (pipe closed or timed out).
using System.Globalization;
using System.IO.Pipes;
using Quabevia.Licensing.Ipc;

namespace Quabevia.Licensing.Stubs.Editor;

public static class Editor
{
    // The same name as MultiClientPipeServer.DefaultPipeName in the client (part 010).
    public static readonly string DefaultPipeName = "Quabevia-LicenseClient-" + Environment.UserName;
    static readonly ISerializer k_Serializer = new JsonSerializer();

    /// <summary>Connects to a pipe as the editor does; throws TimeoutException if it cannot within timeout.</summary>
    public static async Task<NamedPipeClientStream> Connect(string pipe, TimeSpan timeout)
    {
        var stream = new NamedPipeClientStream(".", pipe, PipeDirection.InOut, PipeOptions.Asynchronous);
        try { await stream.ConnectAsync((int)timeout.TotalMilliseconds); return stream; }
        catch (Exception e) { stream.Dispose(); throw new TimeoutException($"cannot connect to pipe {pipe}: {e.Message}", e); }
    }

    /// <summary>Sends each message as one frame and returns the reply frames, in order.
    /// Throws TimeoutException when a reply takes longer than timeout, EndOfStreamException when
    /// the server closes the pipe instead.</summary>
    public static async Task<List<string>> Exchange(Stream stream, IEnumerable<string> jsonMessages, TimeSpan timeout)
    {
        var replies = new List<string>();
        foreach (var json in jsonMessages)
        {
            await stream.WriteMessageAsync(k_Serializer.Encoding.GetBytes(json));
            using var cts = new CancellationTokenSource(timeout);
            await using var frames = stream.GetMessagesAsync(cts.Token).GetAsyncEnumerator();
            bool replied;
            try { replied = await frames.MoveNextAsync(); }
            catch (OperationCanceledException) { throw new TimeoutException($"no reply within {timeout.TotalSeconds} s"); }
            if (!replied) throw new EndOfStreamException("the server closed the pipe without replying");
            replies.Add(k_Serializer.Encoding.GetString(frames.Current));
        }
        return replies;
    }

    /// <summary>Connects to pipe, exchanges the messages, then disconnects.</summary>
    public static async Task<List<string>> Exchange(string pipe, IEnumerable<string> jsonMessages, TimeSpan timeout)
    {
        await using var stream = await Connect(pipe, timeout);
        return await Exchange(stream, jsonMessages, timeout);
    }

    /// <summary>Reads notification frames for duration, or until the server closes the pipe.</summary>
    public static async Task<List<string>> Listen(Stream notifications, TimeSpan duration, Action<string> onEach = null)
    {
        var received = new List<string>();
        using var cts = new CancellationTokenSource(duration);
        try
        {
            await foreach (var frame in notifications.GetMessagesAsync(cts.Token))
            {
                received.Add(k_Serializer.Encoding.GetString(frame));
                onEach?.Invoke(received[^1]);
            }
        }
        catch (OperationCanceledException) { }
        return received;
    }

    public static async Task<int> Main(string[] args)
    {
        string pipe = DefaultPipeName;
        double listen = 0, stay = 0;
        var messages = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--")) { messages.Add(args[i]); continue; }
            if (i + 1 == args.Length) return Usage($"missing value for {args[i]}");
            string option = args[i], value = args[++i];
            if (option == "--pipe") { pipe = value; continue; }
            if (option is not ("--listen-notifications" or "--stay")) return Usage($"unknown option: {option}");
            if (!double.TryParse(value, CultureInfo.InvariantCulture, out var seconds)) return Usage($"not a number: {value}");
            if (option == "--stay") stay = seconds; else listen = seconds;
        }

        var timeout = TimeSpan.FromSeconds(10);
        NamedPipeClientStream api, notifications = null;
        try
        {
            if (listen > 0) notifications = await Connect(pipe + "-notifications", timeout);
            api = await Connect(pipe, timeout);
        }
        catch (TimeoutException e) { notifications?.Dispose(); Console.Error.WriteLine(e.Message); return 2; }

        await using (api)
        await using (notifications)
        {
            var listening = notifications is null ? Task.CompletedTask
                : Listen(notifications, TimeSpan.FromSeconds(listen), n => Console.WriteLine("notification: " + n));
            try
            {
                foreach (var message in messages)
                    Console.WriteLine((await Exchange(api, new[] { message }, timeout))[0]);
            }
            catch (Exception e) when (e is TimeoutException or IOException)
            { Console.Error.WriteLine($"no reply on pipe {pipe}: {e.Message}"); return 3; }
            await Task.WhenAll(listening, Task.Delay(TimeSpan.FromSeconds(stay)));
        }
        return 0;
    }

    static int Usage(string error)
    {
        Console.Error.WriteLine(error + "\nusage: Editor [--pipe NAME] [--listen-notifications SECONDS] [--stay SECONDS] 'JSON1' ...");
        return 1;
    }
}
