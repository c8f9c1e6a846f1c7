/*
 * Defines the notifications pipe server as a MultiClientPipeServerBase whose default name is the
 * request pipe's default name plus "-notifications", and whose pipes are opened for both reading
 * and writing.
 */
using System.IO.Pipes;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Client.Communication.Notifications
{
    // Pipe server sending notifications to Quabevia Editor clients
    public class NotificationsPipeServer : MultiClientPipeServerBase
    {
        public static readonly string DefaultPipeName = MultiClientPipeServer.DefaultPipeName + "-notifications";
        protected override string GetDefaultPipeName { get; } = DefaultPipeName;

        public NotificationsPipeServer(ILogger<NotificationsPipeServer> logger, string pipeName, IPipeHandlerFactory pipeHandlerFactory, int maxConnections = 20)
            : base(logger, pipeName, pipeHandlerFactory, maxConnections)
        {
        }

        protected override PipeDirection PipeDirection => PipeDirection.InOut;
    }
}
