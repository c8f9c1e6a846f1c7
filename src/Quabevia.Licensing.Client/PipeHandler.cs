/*
 * Reads client messages from one pipe stream and hands each to a subclass's HandleRequest, and
 * offers sync and async ways to write replies back on the same stream. StartAcceptRequests loops
 * until the message sequence ends, cancellation is seen or the stream fails. It logs failures
 * instead of rethrowing, so a caller awaiting it just sees the task complete. RequestNumber counts
 * the messages received on this handler.
 */
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Ipc;

namespace Quabevia.Licensing.Client;

internal abstract class PipeHandler : IPipeHandler
{
    protected readonly ILogger m_Log;
    private readonly Stream m_PipeStream;

    /// <summary>
    /// Each handler instance creates a new context, whose SessionId the constructor logs.
    /// </summary>
    public IPipeContext PipeContext { get; } = new PipeContext();

    protected PipeHandler(ILogger logger, Stream pipeStream)
    {
        m_Log = logger;
        m_PipeStream = pipeStream ?? throw new ArgumentNullException(nameof(pipeStream));
        m_Log.LogInformation("new pipe session: {PipeContext.SessionId}", PipeContext.SessionId);
        RequestNumber = 0;
    }

    protected int RequestNumber { get; private set; }

    public async Task StartAcceptRequests(CancellationToken cancellationToken = default)
    {
        m_Log.LogInformation("Start accepting requests");
        try
        {
            // Each yielded item is one complete request; when the sequence finishes the loop exits
            // and the disconnect is logged below.
            await foreach (var requestBytes in m_PipeStream.GetMessagesAsync(cancellationToken))
            {
                // Cancelled while waiting for client request, stop.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Breaking here also falls through to the client-disconnect log line, so that
                    // line does not by itself mean the client left.
                    break;
                }

                // Incremented before HandleRequest, so a subclass sees 1 while handling the first
                // message, 2 for the second, and so on.
                ++RequestNumber;

                HandleRequest(requestBytes);
            }
            m_Log.LogInformation("Detected client disconnect");
        }
        catch (Exception e) when (e is ObjectDisposedException or IOException)
        {
            // A stream disposed from the server side or a broken pipe ends up here and is logged,
            // not propagated.
            m_Log.LogError(e, "Caught exception {ErrorType} while waiting for client requests, stream must have been disposed of by the server", e.GetType().Name);
        }
        catch (Exception e)
        {
            m_Log.LogError(e, "Caught unexpected exception {ErrorType} while waiting for client requests", e.GetType().Name);
        }

        m_Log.LogInformation("End accepting requests");
    }

    /// <summary>
    /// When count is omitted, the whole buffer length is passed on as the length argument.
    /// </summary>
    public void SendMessage(byte[] responseBuffer, int offset = 0, int? count = null) => Write(responseBuffer, offset, count ?? responseBuffer.Length);

    public Task SendMessageAsync(byte[] messageBytes, int offset = 0, int? count = null) => WriteAsync(messageBytes, offset, count ?? messageBytes.Length);

    public abstract void HandleRequest(byte[] messageBytes);

    private void Write(byte[] buffer, int index, int length)
    {
        var contentLength = length - index;
        if (m_Log.IsEnabled(LogLevel.Debug))
        {
            m_Log.LogDebug("Sending {ContentLength} bytes to client ...", contentLength);
        }
        m_PipeStream.WriteMessage(buffer, index, length);
        if (m_Log.IsEnabled(LogLevel.Debug))
        {
            m_Log.LogDebug("{ContentLength} bytes sent to client ", contentLength);
        }
    }

    private async Task WriteAsync(byte[] buffer, int index, int length)
    {
        var contentLength = length - index;

        if (m_Log.IsEnabled(LogLevel.Debug))
        {
            m_Log.LogDebug("Sending {ContentLength} bytes to client (async) ...", contentLength);
        }
        await m_PipeStream.WriteMessageAsync(buffer, index, length);
        if (m_Log.IsEnabled(LogLevel.Debug))
        {
            m_Log.LogDebug("{ContentLength} bytes sent to client (async)", contentLength);
        }
    }

    /// <summary>
    /// Any exception from disposing the stream is logged as a warning and swallowed, so disposing
    /// the handler never throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            m_Log.LogInformation("Disposing named pipe");
            m_PipeStream.Dispose();
        }
        catch (Exception e)
        {
            m_Log.LogWarning(e, "Exception caught while disposing client stream");
        }
    }
}
