/*
 * Span for a single IPC request, created before the request name is known and then filled in by
 * SetRequestName and SetResponse.
 */
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class IpcRequestSpan : ClientSpanBase
    {
        public const string EventTypeName = "licensing.client.ipcRequest.v1";

        public IpcRequestSpan() : base(EventTypeName)
        {
            // Placeholder that stays in the data if SetRequestName is never called.
            AddData("requestName", "UnknownRequest");
        }

        public void SetRequestName(string requestName)
        {
            Operation = requestName;
            AddData("requestName", requestName);
        }
        
        public void SetResponse(Response response)
        {
            AddData("responseCode", response.ResponseCode);
            AddData("responseStatus", response.ResponseStatus);
        }
    }
}
