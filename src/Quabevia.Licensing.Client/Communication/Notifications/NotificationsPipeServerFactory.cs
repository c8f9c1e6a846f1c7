/*
 * Builds notification pipe servers that share one NotificationsPipeHandler factory and register
 * each connection with the notification hub. Create makes a new NotificationsPipeServer with its
 * own logger and subscribes the hub's ConnectClient and DisconnectClient to its connect and
 * disconnect events before returning it.
 */
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Client.Communication.Notifications
{
    internal class NotificationsPipeServerFactory : IMultiClientPipeServerFactory<NotificationsPipeServer>
    {
        private readonly ScopedPipeHandlerFactory<NotificationsPipeHandler> m_PipeHandlerFactory;
        private readonly Services.Notification.INotificationHub m_NotificationHub;
        private readonly ILoggerFactory m_LoggerFactory;

        public NotificationsPipeServerFactory(ScopedPipeHandlerFactory<NotificationsPipeHandler> pipeHandlerFactory, Services.Notification.INotificationHub notificationHub, ILoggerFactory loggerFactory)
        {
            m_PipeHandlerFactory = pipeHandlerFactory;
            m_NotificationHub = notificationHub;
            m_LoggerFactory = loggerFactory;
        }

        /// <summary>
        /// Each call makes a separate server with its own subscriptions, so the hub receives events
        /// from every server created.
        /// </summary>
        public NotificationsPipeServer Create(string pipeName, int maxConnections = 20)
        {
            var pipeServer = new NotificationsPipeServer(m_LoggerFactory.CreateLogger<NotificationsPipeServer>(), pipeName, m_PipeHandlerFactory, maxConnections);
            pipeServer.PipeConnected += m_NotificationHub.ConnectClient;
            pipeServer.PipeDisconnected += m_NotificationHub.DisconnectClient;
            return pipeServer;
        }
    }
}
