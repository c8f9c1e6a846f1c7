using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Adds the bearer token to the floating licensing service's requests. The token is process
    /// wide: the CLI (--accessToken or the access token file) and the IPC AccessTokenRequest set
    /// it. No header is added while the token is empty or past its expiry; an expiry of
    /// DateTime.UnixEpoch means the expiry is unknown.
    /// </summary>
    public class HeaderHttpHandler : DelegatingHandler
    {
        public static (string Token, DateTime Expiry) TokenInfo { get; set; } = (string.Empty, DateTime.UnixEpoch);

        protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AddAuthorizationHeader(request);
            return base.Send(request, cancellationToken);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AddAuthorizationHeader(request);
            return base.SendAsync(request, cancellationToken);
        }

        private static void AddAuthorizationHeader(HttpRequestMessage request)
        {
            var (token, expiry) = TokenInfo;
            if (!string.IsNullOrEmpty(token) && (expiry == DateTime.UnixEpoch || expiry > DateTime.UtcNow))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }
    }
}
