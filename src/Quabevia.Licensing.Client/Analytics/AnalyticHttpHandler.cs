/*
 * HTTP pipeline handler that stamps each outgoing request, synchronous or asynchronous, with a
 * user agent and tracing headers before passing it to the inner handler. The values come from the
 * ambient Activity: its root id becomes the correlation id, and its operation name plus the
 * productAgent and session baggage entries fill the product, operation and session headers. With
 * no current Activity only the user agent is added. TraceData holds those three values and formats
 * them for the debug log.
 */
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client.Analytics
{
    public class AnalyticHttpHandler<TConsumer> : DelegatingHandler
    {
        public const string RequestHeaderQuabeviaProduct     = "X-Product-Agent";
        public const string RequestHeaderRequestName        = "X-Operation";
        public const string RequestHeaderIpcSession         = "X-IpcSession";
        public const string RequestHeaderClientCorrelationId = "X-LicensingCorrelationId";

        /// <summary>
        /// Computed once per closed generic type and reused for every request.
        /// </summary>
        private static readonly string k_UserAgent = CommonUtils.GetUserAgentFromEntryAssembly();
        private readonly ILogger<AnalyticHttpHandler<TConsumer>> m_Logger;

        public AnalyticHttpHandler(ILogger<AnalyticHttpHandler<TConsumer>> logger)
        {
            m_Logger = logger;
        }

        protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AppendAnalyticHeaders(request);
            return base.Send(request, cancellationToken);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AppendAnalyticHeaders(request);
            return base.SendAsync(request, cancellationToken);
        }

        internal void AppendAnalyticHeaders(HttpRequestMessage request)
        {
            // TryParseAdd skips a value it cannot parse instead of throwing, so a malformed user
            // agent never blocks the request.
            request.Headers.UserAgent.TryParseAdd(k_UserAgent);
            if (Activity.Current != null)
            {
                // RootId is shared by every nested Activity in one trace, so all requests made
                // within it carry the same correlation id.
                AddFieldToHeader(request, RequestHeaderClientCorrelationId, Activity.Current?.RootId);
            }

            var traceDataResult = GetCurrentTraceData();
            if (traceDataResult?.Success == true)
            {
                m_Logger.LogDebug("[ANALYTIC]: {TraceData}", traceDataResult.Value);
                // A header value the collection rejects throws; the failure is logged at debug
                // level and the request is still sent, possibly with only some headers.
                try
                {
                    AddFieldToHeader(request, RequestHeaderQuabeviaProduct, traceDataResult.Value.ProductAgent);
                    AddFieldToHeader(request, RequestHeaderRequestName,    traceDataResult.Value.RequestName);
                    AddFieldToHeader(request, RequestHeaderIpcSession,     traceDataResult.Value.Session);
                }
                catch (System.Exception e)
                {
                    m_Logger.LogDebug(e, "Couldn't set analytic headers");
                }
            }
            else
            {
                m_Logger.LogDebug("[ANALYTIC]: No DATA");
            }
        }

        /// <summary>
        /// A value the caller already set is kept and the trace value is ignored.
        /// </summary>
        static void AddFieldToHeader(HttpRequestMessage request, string key, string value)
        {
            if (!request.Headers.Contains(key))
            {
                request.Headers.Add(key, value);
            }
        }

        private static Result<TraceData> GetCurrentTraceData()
        {
            if (Activity.Current != null)
            {
                // A missing baggage key yields the default pair, so that property is null rather
                // than throwing.
                return Result.Ok(
                    new TraceData
                    {
                        RequestName  = Activity.Current.OperationName,
                        ProductAgent = Activity.Current.Baggage.FirstOrDefault(x => x.Key == "productAgent").Value,
                        Session      = Activity.Current.Baggage.FirstOrDefault(x => x.Key == "session").Value
                    });
            }

            return Result.Fail<TraceData>("no activity");
        }
    }

    public class TraceData
    {
        public string RequestName  { get; set; }
        public string ProductAgent { get; set; }
        public string Session      { get; set; }

        /// <summary>
        /// Lists only non-empty fields joined by " | ", e.g. "RequestName: resolve | Session: abc";
        /// with all three empty it returns an empty string.
        /// </summary>
        public override string ToString()
        {
            var list = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(RequestName))  list.Add("RequestName: " + RequestName);
            if (!string.IsNullOrEmpty(ProductAgent)) list.Add("ProductAgent: " + ProductAgent);
            if (!string.IsNullOrEmpty(Session))      list.Add("Session: " + Session);
            return string.Join(" | ", list);
        }
    }
}
