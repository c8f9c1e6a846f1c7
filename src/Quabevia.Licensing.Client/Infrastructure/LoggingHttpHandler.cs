/*
 * Times each send with a stopwatch and logs one entry before the send and one after it. TConsumer
 * appears only in the logger's type, so each consuming client gets its own log category.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Client.Infrastructure
{
    /// <summary>
    /// Logs each request of the consumer's HttpClient and its outcome (status and duration); a
    /// failure to send is logged and rethrown.
    /// </summary>
    public class LoggingHttpHandler<TConsumer> : DelegatingHandler
    {
        private readonly ILogger<LoggingHttpHandler<TConsumer>> m_Logger;

        public LoggingHttpHandler(ILogger<LoggingHttpHandler<TConsumer>> logger)
        {
            m_Logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            m_Logger.LogDebug("Sending {Method} {Uri}", request.Method, request.RequestUri);
            var stopwatch = Stopwatch.StartNew();
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // A non-success status is not an exception, so the response goes back to the
                // caller after a Warning entry. {StatusCode:D} writes the number, for example 404,
                // not the enum name.
                m_Logger.Log(response.IsSuccessStatusCode ? LogLevel.Information : LogLevel.Warning,
                    "{Method} {Uri} returned {StatusCode:D} {ReasonPhrase} in {Milliseconds} ms",
                    request.Method, request.RequestUri, response.StatusCode, response.ReasonPhrase, stopwatch.ElapsedMilliseconds);
                return response;
            }
            catch (System.Exception ex)
            {
                m_Logger.LogWarning("{Method} {Uri} failed after {Milliseconds} ms: {Message}",
                    request.Method, request.RequestUri, stopwatch.ElapsedMilliseconds, ex.Message);
                // throw; keeps the original stack trace, and cancellation is logged the same way
                // before it propagates.
                throw;
            }
        }
    }
}
