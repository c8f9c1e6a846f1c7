using System.Collections.Concurrent;
using System.IO.Pipes;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client;

/// <summary>
/// Keeps one pipe instance always listening. Each accepted client is served on its own task while a
/// fresh instance is started for the next client.
/// </summary>
public abstract class MultiClientPipeServerBase : IDisposable
{
    private const int k_PipeServerBufferSize = 16384;

    private readonly string m_PipeName;
    private readonly IPipeHandlerFactory m_PipeHandlerFactory;
    private readonly int m_MaxConnections;
    private readonly string m_IpcServerType;

    /// <summary>
    /// Only ever incremented, so each listening instance gets a distinct number, used as its key in
    /// m_ActiveConnections.
    /// </summary>
    private long m_PipeNumber;
    private readonly ManualResetEvent m_WaitingForConnection = new(false);
    private ConcurrentDictionary<long, PipeConnection> m_ActiveConnections = new();

    internal CancellationTokenSource m_CancelServer = new();

    /// <summary>
    /// Counts the listening instance plus every instance serving a client. It is incremented on
    /// entry to StartServerTaskAsync and decremented in its finally.
    /// </summary>
    private int m_ConnectionCount;

    protected abstract string GetDefaultPipeName { get; }
    protected abstract PipeDirection PipeDirection { get; }

    protected ILogger Log { get; }

    /// <summary>
    /// Read through Interlocked so other threads see the latest value.
    /// </summary>
    internal int ConnectionCount => Interlocked.CompareExchange(ref m_ConnectionCount, 0, 0);

    /// <summary>
    /// Raises the thread pool floor so many concurrent connection tasks start without injection
    /// delay. For example, 8 cores gives 400 worker threads and 8 I/O completion threads.
    /// </summary>
    static MultiClientPipeServerBase() => ThreadPool.SetMinThreads(50 * Environment.ProcessorCount, Environment.ProcessorCount);

    protected MultiClientPipeServerBase(
        ILogger logger,
        string pipeName,
        IPipeHandlerFactory pipeHandlerFactory,
        int maxConnections = 20)
    {
        Log = logger;
        m_IpcServerType = GetType().Name;

        if (string.IsNullOrWhiteSpace(pipeName))
        {
            throw new ArgumentNullException(nameof(pipeName));
        }

        if (pipeHandlerFactory == null)
        {
            throw new ArgumentNullException(nameof(pipeHandlerFactory));
        }

        if (maxConnections <= 0)
        {
            throw new ArgumentException($"{nameof(maxConnections)} should be greater than 0");
        }

        m_PipeName = pipeName;
        m_PipeHandlerFactory = pipeHandlerFactory;

        // One slot is reserved for the idle listener. With maxConnections 20 this is 21: twenty
        // clients can be served while a 21st instance listens, and a client accepted when the
        // count reaches 21 is disconnected.
        m_MaxConnections = maxConnections + 1;
    }

    public event EventHandler<IPipeHandler> PipeConnected;
    public event EventHandler<IPipeHandler> PipeDisconnected;

    internal void OnPipeConnected(IPipeHandler pipeHandler) => PipeConnected?.Invoke(this, pipeHandler);

    internal void OnPipeDisconnected(IPipeHandler pipeHandler) => PipeDisconnected?.Invoke(this, pipeHandler);

    public void Start()
    {
        // This is useful to debug which process is starting the background server.
        Log.LogInformation("Starting named pipe server (on thread: {CurrentThreadManagedThreadId})", Environment.CurrentManagedThreadId);

        var pipePath = PlatformHelper.GetPipeFullPath(m_PipeName);
        var pipeOpened = PlatformHelper.PipeIsAlreadyOpened(m_PipeName);

        // Windows refuses a second server on the same name, so an existing pipe stops startup
        // here.
        if (PlatformHelper.RuntimeInfo.IsWindows && pipeOpened)
        {
            throw new InvalidOperationException($"Named pipe {m_PipeName} already exists");
        }

        // On Linux only, check whether the file path exists, and clean it up
        // if it does.
        // Reason: Since we use FileOptions.Asynchronous, the file will not
        // be deleted when we close the pipe (it will mark the file for later deletion).
        // We need to check on Linux, if the file exists before starting the background
        // server AND delete it, or we will not be able to create the named pipe again.
        if (!PlatformHelper.RuntimeInfo.IsWindows)
        {
            try
            {
                // File.Delete does not throw when the file is absent. Other failures propagate out
                // of Start after the warning check.
                File.Delete(pipePath);
            }
            finally
            {
                if (File.Exists(pipePath))
                {
                    Log.LogWarning("{PipeName} still exists after delete attempt", m_PipeName);
                }
            }
        }

        ListenToConnection(m_CancelServer.Token);

        // Blocks until the first instance signals. The finally in StartServerTaskAsync also sets
        // the event, so a failed start does not hang here.
        m_WaitingForConnection.WaitOne();
        Log.LogInformation("Named pipe server started");

        LicensingClientAnalytics.SendIpcStartListeningEvent(m_IpcServerType, IsOnPrimaryChannel());
    }

    /// <summary>
    /// Case-insensitive comparison against the subclass's default name.
    /// </summary>
    public bool IsOnPrimaryChannel()
        => m_PipeName.Equals(GetDefaultPipeName, StringComparison.OrdinalIgnoreCase);

    private void ListenToConnection(CancellationToken token)
    {
        // The returned task is not awaited. Each call adds exactly one listening instance, so
        // every exit path that keeps serving calls this once.
        Task.Factory.StartNew(async () => await StartServerTaskAsync(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Current)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    internal async Task StartServerTaskAsync(CancellationToken token)
    {
        // Counted before the stream exists so the finally always balances it.
        Interlocked.Increment(ref m_ConnectionCount);

        var localPipeNumber = Interlocked.Increment(ref m_PipeNumber);

        try
        {
            // The instance limit equals m_MaxConnections, and CurrentUserOnly restricts clients to
            // the same user.
            var server = new NamedPipeServerStream(
                PlatformHelper.GetServerPipePath(m_PipeName),
                PipeDirection,
                m_MaxConnections,
                PipeTransmissionMode.Byte,
                PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous,
                inBufferSize: k_PipeServerBufferSize,
                outBufferSize: k_PipeServerBufferSize);

            await using (server)
            {
                // The signal below indicating we entered wait may be premature.
                // Although the named pipe connection (on Unix systems) is initialized at construction time,
                // it's only on the call to WaitForConnection that it proceeds with creating the Unix domain socket.
                m_WaitingForConnection.Set();

                Log.LogInformation("Waiting for a connection (pipe #{LocalPipeNumber})", localPipeNumber);

                try
                {
                    await server.WaitForConnectionAsync(token);
                }
                catch (Exception exception)
                {
                    // Cancellation during shutdown ends this instance quietly without starting a
                    // replacement.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    Log.LogError(exception, "An error occurred while waiting for a connection (pipe #{LocalPipeNumber}). Will continue listening for new connections", localPipeNumber);
                    LicensingClientAnalytics.SendIpcError($"An error occurred while waiting for a connection: {exception.Message}", new Dictionary<string, object> { { "pipeNumber", localPipeNumber } });

                    //prevent the server to spam on an error about the same exception, which may also spam the profiler
                    //and may mask issues other than the one that caused the exception.
                    await Task.Delay(10, token);
                    // Replaces this instance so one listener remains after a failed wait. If
                    // shutdown begins during the 10 ms delay, it throws
                    // OperationCanceledException, which the outer handler logs.
                    ListenToConnection(token);
                    return;
                }

                if (token.IsCancellationRequested)
                {
                    Log.LogInformation("Shutting down (pipe #{LocalPipeNumber})", localPipeNumber);
                    return;
                }

                // The count includes this instance, so reaching the limit means no slot remains
                // for both this client and a listener.
                if (ConnectionCount >= m_MaxConnections)
                {
                    Log.LogWarning("Maximum connection reach {ConnectionCount}. Disconnect and Closing (pipe #{LocalPipeNumber})", ConnectionCount, localPipeNumber);
                    LicensingClientAnalytics.SendIpcError($"Maximum connection reach {ConnectionCount}", new Dictionary<string, object> { { "pipeNumber", localPipeNumber } });
                    server.Disconnect();

                    server.Close();

                    // Rejecting the client frees this instance, so a replacement listener is
                    // started.
                    ListenToConnection(token);
                    return;
                }

                // Try to listen once more before blocking for the handler to complete.
                // We then allow simultaneous connections, which is required to avoid
                // interleaving issues between multi-client and IPC messages.
                ListenToConnection(token);

                using var connection = m_PipeHandlerFactory.CreatePipeHandler(server);
                using var connectionSpan = LicensingClientAnalytics.IpcConnectionSpan(ConnectionCount, connection.Handler.PipeContext.SessionId, m_IpcServerType);

                connection.Handler.PipeContext.OnPipeContextUpdated += connectionSpan.UpdateIpcContext;

                // Registered so DisposeServer can force-close it if it outlives the shutdown
                // timeout.
                m_ActiveConnections.AddOrUpdate(localPipeNumber, _ => connection, (_, _) => connection);

                OnPipeConnected(connection.Handler);

                Log.LogInformation("A new client is connecting (pipe #{LocalPipeNumber})", localPipeNumber);
                // Returns when the client disconnects or the token is cancelled. PipeHandler logs
                // its own errors instead of throwing.
                await connection.Handler.StartAcceptRequests(token);

                Log.LogInformation("Connection closed (pipe #{LocalPipeNumber})", localPipeNumber);

                OnPipeDisconnected(connection.Handler);
            }
        }
        catch (IOException exception)
        {
            // Not much we can do to ensure the server keeps running,
            // so instead, we cancel the token, and let the server close.
            // The client library will not be able to connect to Licensing Client and report a CantConnectException,
            // but at least this will mean that it will recover gracefully.
            // Otherwise the editor might hang.

            Log.LogError(exception, "PipeServer limit has reached. Max permitted={MaxConnections}", m_MaxConnections);
            Log.LogError("The server will close");

            // Any IOException here, including failure to create a further pipe instance, cancels
            // the whole server instead of listening again.
            m_CancelServer.Cancel();
            throw;
        }
        catch (OperationCanceledException)
        {
            // The server is shutting down.
            Log.LogInformation("Server shutting down: aborting connection (pipe #{LocalPipeNumber})", localPipeNumber);
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Unhandled exception occurred (pipe #{LocalPipeNumber}); aborting connection", localPipeNumber);

            // Each inner exception is reported separately so none is hidden behind the aggregate's
            // message.
            if (exception is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.Flatten().InnerExceptions)
                {
                    LicensingClientAnalytics.SendIpcError($"{innerException.Message}, {innerException.Source}");
                }
            }
            else
            {
                LicensingClientAnalytics.SendIpcError(exception.Message);
            }

            throw;
        }
        finally
        {
            // Ensure the server stops blocking any threads waiting on
            // signal to indicate it has started listening.
            m_WaitingForConnection.Set();

            // Runs on every exit, including a failed stream constructor, keeping the count
            // balanced.
            Interlocked.Decrement(ref m_ConnectionCount);

            // result is null when the instance failed before registering a connection.
            m_ActiveConnections.TryRemove(localPipeNumber, out var result);

            result?.Dispose();
        }
    }

    private void DisposeServer()
    {
        // This is useful to debug which process is disposing the background server.
        Log.LogInformation("Named pipe server is shutting down (thread: {CurrentThreadManagedThreadId})", Environment.CurrentManagedThreadId);

        if (!m_CancelServer.IsCancellationRequested)
        {
            m_CancelServer.Cancel();
        }

        // Waits up to two seconds for every instance to exit after cancellation. Handlers still
        // blocked after that are disposed to force their streams closed.
        if (!SpinWait.SpinUntil(() => m_ConnectionCount == 0, TimeSpan.FromSeconds(2)))
        {
            Log.LogWarning("Timed-out waiting for connections to close. Now disposing open pipes");
            m_ActiveConnections.Values.ToList().ForEach(x => x.Dispose());
        }

        Log.LogInformation("Named pipe server has shutdown");

        m_CancelServer.Dispose();
        m_WaitingForConnection.Dispose();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeServer();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The finalizer passes false, so pipes and handles are released only through Dispose.
    /// </summary>
    ~MultiClientPipeServerBase()
    {
        Dispose(false);
    }
}
