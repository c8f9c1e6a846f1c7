using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    /// <summary>
    /// Records the client's protocol version, user agent and correlation id in its pipe context,
    /// lets the orchestrator know (floating licensing acquires or joins a lease here), and answers
    /// with this side's protocol version, the session id, the context values, the product version,
    /// the machine id and the analytics correlation id. The handshake itself always succeeds (200);
    /// a floating licence the orchestrator could not get is reported in ResponseStatus.
    /// </summary>
    class HandshakeController : Controller<HandshakeRequest>
    {
        /// <summary>
        /// The IPC protocol version of this client, as its analytics header advertises it.
        /// </summary>
        internal const string ProtocolVersion = "1.13";

        readonly IPipeContext m_PipeContext;
        readonly ILicensingOrchestrator m_Orchestrator;
        readonly IContextProvider m_ContextProvider;
        readonly IRuntimeInfo m_RuntimeInfo;
        readonly ILogger<HandshakeController> m_Logger;

        public HandshakeController(IPipeContext pipeContext, ILicensingOrchestrator orchestrator, IContextProvider contextProvider,
            IRuntimeInfo runtimeInfo, ILogger<HandshakeController> logger)
        {
            m_PipeContext = pipeContext;
            m_Orchestrator = orchestrator;
            m_ContextProvider = contextProvider;
            m_RuntimeInfo = runtimeInfo;
            m_Logger = logger;
        }

        public override Response HandleRequest(HandshakeRequest request)
        {
            (m_PipeContext as IMutablePipeContext)?.Update(request.ProtocolVersion, request.UserAgent, request.ExternalCorrelationId);

            var result = m_Orchestrator.OnClientHandshakeSuccess(m_PipeContext, ConvertToProductType(request.ProductType));
            if (!result.Success)
            {
                m_Logger.LogWarning("Handshake of session {SessionId}: {Error}", m_PipeContext.SessionId, result.Error);
            }

            return new HandshakeResponse
            {
                ResponseCode = 200,
                ResponseStatus = result.Success ? "Handshake successful" : result.Error,
                ProtocolVersion = ProtocolVersion,
                SessionId = m_PipeContext.SessionId,
                Context = m_ContextProvider.Dump().AsReadOnly(),
                AssemblyProductVersion = CommonUtils.GetProductAndVersionFromAssembly().Item2,
                MachineId = new MachineIdGenerator(m_RuntimeInfo).GetMachineId(m_ContextProvider),
                CorrelationId = Activity.Current?.RootId
            };
        }
    }
}
