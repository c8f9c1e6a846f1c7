/*
 * Builds request/response pipe servers that share one ApiPipeHandler factory and report connects
 * and disconnects to the licensing orchestrator. Each Create call makes a new
 * MultiClientPipeServer with its own logger and subscribes the orchestrator's handlers to that
 * server's events before returning it, so the events are wired before the caller can use the
 * server.
 */
using Quabevia.Licensing.Client.Services;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Client.Communication
{
    internal class MultiClientPipeServerFactory : IMultiClientPipeServerFactory<MultiClientPipeServer>
    {
        private readonly ScopedPipeHandlerFactory<ApiPipeHandler> m_PipeHandlerFactory;
        private readonly ILicensingOrchestrator m_LicensingOrchestrator;
        private readonly ILoggerFactory m_LoggerFactory;

        public MultiClientPipeServerFactory(ScopedPipeHandlerFactory<ApiPipeHandler> pipeHandlerFactory, ILicensingOrchestrator licensingOrchestrator, ILoggerFactory loggerFactory)
        {
            m_PipeHandlerFactory = pipeHandlerFactory;
            m_LicensingOrchestrator = licensingOrchestrator;
            m_LoggerFactory = loggerFactory;
        }

        /// <summary>
        /// maxConnections defaults to 20 and is passed to the server unchanged.
        /// </summary>
        public MultiClientPipeServer Create(string pipeName, int maxConnections = 20)
        {
            var pipeServer = new MultiClientPipeServer(m_LoggerFactory.CreateLogger<MultiClientPipeServer>(), pipeName, m_PipeHandlerFactory, maxConnections);
            pipeServer.PipeConnected += m_LicensingOrchestrator.OnClientConnected;
            pipeServer.PipeDisconnected += m_LicensingOrchestrator.OnClientDisconnected;
            return pipeServer;
        }
    }
}
