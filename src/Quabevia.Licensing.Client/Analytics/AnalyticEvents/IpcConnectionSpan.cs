/*
 * Span for one IPC connection: the constructor records the connection count, session id and server
 * type, and UpdateIpcContext later adds the client's protocol version and agent.
 */
using Quabevia.Licensing.Ipc;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class IpcConnectionSpan : ClientSpanBase
    {
        public const string EventTypeName = "licensing.client.ipcConnection.v2";

        public IpcConnectionSpan(int connectionCount, string sessionId, string ipcServerType) : base(EventTypeName)
        {
            AddData("connectionCount", connectionCount);
            AddData("sessionId", sessionId);
            AddData("ipcServerType", ipcServerType);
        }

        public void UpdateIpcContext(string protocolVersion, string userAgent, string externalCorrelationId)
        {
            // The correlation id is kept only on the span property and is not added as a data
            // field.
            ProductAgent = userAgent;
            ExternalCorrelationId = externalCorrelationId;
            AddData("productAgent", userAgent);
            AddData("protocolVersion", protocolVersion);
        }
    }
}
