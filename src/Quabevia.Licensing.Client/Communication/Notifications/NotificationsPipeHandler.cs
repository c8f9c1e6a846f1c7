using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Ipc;

namespace Quabevia.Licensing.Client.Communication.Notifications
{
    // Handles the notifications pipe server connection with a Quabevia Editor client
    public sealed class NotificationsPipeHandler : IPipeHandler, IDisposable
    {
        private readonly PipeStream m_PipeStream;
        private readonly ILogger m_Log;

        public IPipeContext PipeContext { get; } = new PipeContext();

        public NotificationsPipeHandler(ILogger logger, PipeStream pipeStream)
        {
            m_Log = logger;
            m_PipeStream = pipeStream ?? throw new ArgumentNullException(nameof(pipeStream));
        }

        /// <summary>
        /// Inbound data on this channel is read and discarded; the loop only notices when the
        /// client goes away. It ends on cancellation, on disconnection, or when a read returns zero
        /// bytes, which means the client closed its end.
        /// </summary>
        public async Task StartAcceptRequests(CancellationToken cancellationToken = default)
        {
            byte[] buffer = new byte[4096];
            try
            {
                while (!cancellationToken.IsCancellationRequested && m_PipeStream.IsConnected)
                {
                    // The delay is where a cancelled token usually surfaces, as
                    // TaskCanceledException, which the catch below treats as a normal exit.
                    await Task.Delay(100, cancellationToken);

                    if (await m_PipeStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken) == 0)
                        break;
                }
            }
            catch (TaskCanceledException)
            {
                // async task cancelled, exit gracefully
            }
        }

        /// <summary>
        /// Write failures are logged and swallowed, so callers never get an exception from sending
        /// a notification.
        /// </summary>
        public void SendMessage(byte[] responseBuffer, int offset = 0, int? count = null)
        {
            // Don't attempt to write to a disconnected pipe
            if (!m_PipeStream.IsConnected)
                return;
            
            try
            {
                m_PipeStream.WriteMessage(responseBuffer, offset, count);
            }
            // The client has closed the pipe without us noticing, so we stop sending notifications
            catch (Exception ex)
            {
                m_Log.LogError(ex, "An error occured while sending notification to client");
            }
        }

        /// <summary>
        /// Same contract as SendMessage: a disconnected pipe makes this a no-op and failures are
        /// only logged.
        /// </summary>
        public async Task SendMessageAsync(byte[] messageBytes, int offset = 0, int? count = null)
        {
            // Don't attempt to write to a disconnected pipe
            if (!m_PipeStream.IsConnected)
                return;
            
            try
            {
                await m_PipeStream.WriteMessageAsync(messageBytes, offset, count);
            }
            // The client has closed the pipe without us noticing, so we stop sending notifications
            catch (Exception ex)
            {
                m_Log.LogError(ex, "An error occured while sending async notification to client");
            }
        }

        public void Dispose()
        {
            try
            {
                // Close the pipe stream to the client.
                m_PipeStream.Dispose();
            }
            // The PipeStream has already been disposed OR
            // The client has closed the pipe without us noticing, so we should close the stream
            catch (Exception ex)
            {
                m_Log.LogWarning(ex, "Exception caught while disposing client stream");
            }
        }
    }
}
