/*
 * A delegating HTTP handler that reports failed requests on a text writer and still passes
 * responses down the pipeline. An HttpRequestException is caught and turned into a 503 response.
 * Responses below 400 pass through untouched. Error bodies are printed, as a ProblemDetails
 * summary when one with a title can be read, and are then replaced with fresh string content so
 * callers can still read them.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.CommandExecutors
{
    class HttpConsoleHandler : DelegatingHandler
    {
        private readonly TextWriter m_Output;

        public HttpConsoleHandler(TextWriter output) : base()
        {
            m_Output = output;
        }

        public HttpConsoleHandler(TextWriter output, HttpMessageHandler innerHandler) : base(innerHandler)
        {
            m_Output = output;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;
            try
            {
                // Only HttpRequestException is caught; other exceptions, such as cancellation,
                // propagate to the caller.
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                m_Output.WriteLine($"An error occurred while sending request to {request.RequestUri}: {e.InnerException?.Message ?? e.Message}");

                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }

            // Any status below 400, e.g. a 302, counts as success here.
            if (response.IsSuccessStatusCode || (int)response.StatusCode < 400)
            {
                return response;
            }

            m_Output.WriteLine($"Error [{(int)response.StatusCode} {response.ReasonPhrase}] received from: {request.RequestUri}");

            if (response.Content == null)
            {
                return response;
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(responseContent))
            {
                return response;
            }
            try
            {
                var problemDetails = JsonConvert.DeserializeObject<ProblemDetails>(responseContent);
                // JSON that parses but has no Title, or parses to null, is printed raw, the same
                // as a body that is not JSON.
                if (problemDetails is null || string.IsNullOrWhiteSpace(problemDetails.Title))
                {
                    m_Output.WriteLine(responseContent);
                }
                else
                {
                    m_Output.WriteLine($"[{problemDetails}]");
                }
            }
            catch (JsonException)
            {
                m_Output.WriteLine(responseContent);
            }

            // Allow anyone to still read the content
            response.Content = new StringContent(responseContent, Encoding.UTF8, response.Content.Headers.ContentType?.MediaType);

            return response;
        }
    }
}
