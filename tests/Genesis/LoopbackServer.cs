using System.Net;
using System.Text;

namespace Quabevia.Licensing.Tests.Genesis
{
    /// <summary>
    /// A loopback HTTP listener on a free port; records each request and answers with the given function.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// TestClient holds the sc-test-client header and is null when the request lacks it.
        /// </summary>
        public record Received(string Method, string PathAndQuery, string Authorization, string ContentType, string Body, string TestClient = null);

        readonly HttpListener m_Listener = new HttpListener();
        readonly Func<Received, (int Status, string ContentType, string Body)> m_Answer;
        readonly List<Received> m_Requests = new List<Received>();

        public string BaseUrl { get; }

        public LoopbackServer(Func<Received, (int Status, string ContentType, string Body)> answer)
        {
            m_Answer = answer;
            var port = Loopback.FreePort();
            BaseUrl = $"http://127.0.0.1:{port}/";
            m_Listener.Prefixes.Add(BaseUrl);
            m_Listener.Start();
            _ = Task.Run(Serve);
        }

        public IReadOnlyList<Received> Requests
        {
            // Serve adds from a background task, so the list is copied under the same lock that
            // guards the adds.
            get { lock (m_Requests) return m_Requests.ToList(); }
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
                try { context = await m_Listener.GetContextAsync(); }
                catch { return; }

                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var received = new Received(context.Request.HttpMethod, context.Request.Url.PathAndQuery,
                    context.Request.Headers["Authorization"], context.Request.ContentType, await reader.ReadToEndAsync(),
                    context.Request.Headers["sc-test-client"]);
                lock (m_Requests) m_Requests.Add(received);

                // The answer function sees the full request, body included, so a test can vary the
                // reply by what was sent.
                var (status, contentType, body) = m_Answer(received);
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                // A null content type leaves the listener's default in place.
                if (contentType != null) context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => m_Listener.Close();
    }
}
