/*
 * Handles one pipe connection: StartAcceptRequests returns a Task and takes an optional
 * cancellation token, and replies go out synchronously or asynchronously from a byte buffer with
 * an offset and an optional count. The factory wraps a server PipeStream into a PipeConnection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client.Communication
{
    public interface IPipeHandler : IDisposable
    {
        IPipeContext PipeContext { get; }
        Task StartAcceptRequests(CancellationToken cancellationToken = default);
        void SendMessage(byte[] responseBuffer, int offset = 0, int? count = null);
        Task SendMessageAsync(byte[] messageBytes, int offset = 0, int? count = null);
    }

    public interface IPipeHandlerFactory
    {
        PipeConnection CreatePipeHandler(System.IO.Pipes.PipeStream serverStream);
    }
}
