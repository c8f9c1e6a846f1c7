/*
 * Wraps the HTTP calls a client makes to a licensing server: floating and borrow leases,
 * activation sessions, entitlement download and product usage reporting. TryInitialize must set
 * the HttpClient base address first, because every route here is relative. Each call builds its
 * JSON body from the client context (or a small dictionary) and maps the outcome to a Result
 * instead of throwing. Exceptions raised inside the try blocks are logged and turned into
 * failures. The access token is kept in the static HeaderHttpHandler.TokenInfo, shared across the
 * process rather than held per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;
using Newtonsoft.Json;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Services.Licensing
{
    /// <summary>
    /// Lease and session operations return Result values carrying a message or status code, so
    /// callers branch on success instead of catching exceptions.
    /// </summary>
    internal class FloatingLicensingService : IFloatingLicensingService
    {
        private readonly ILogger<FloatingLicensingService> m_Logger;

        /// <summary>
        /// File name looked up under the hub user directory when SetupHttpClientAccessToken gets no
        /// token argument.
        /// </summary>
        internal const string AccessTokenFileName = "accessToken.json";
        /// <summary>
        /// IsBorrowSupported uses these texts as both the log line and the failure message, so
        /// callers receive the same wording that is logged.
        /// </summary>
        internal const string BorrowNotSupported = "License borrow is not supported.";
        internal const string BorrowNotAllowed = "License borrow is not allowed.";
        internal const string BorrowSupportCheckFailed = "Failed to check for license borrow support";
        internal const string ServerNotHealthy = "The Licensing Server is not healthy, please try again later. If the problem persists, contact an Administrator.";

        private readonly HttpClient m_HttpClient;
        private readonly LicensingServiceConfiguration m_Configuration;
        private readonly IContextProvider m_ContextProvider;

        public FloatingLicensingService(ILogger<FloatingLicensingService> logger,
            LicensingServiceConfiguration configuration,
            HttpClient httpClient,
            IContextProvider contextProvider)
        {
            m_Logger = logger;
            m_Configuration = configuration;
            // Only the HttpClient is null-checked; every method depends on it, while a null
            // logger, configuration or context provider would only fail when first used.
            m_HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            m_ContextProvider = contextProvider;
        }

        /// <summary>
        /// Call this once before any request: with no base address the relative URIs cannot be
        /// sent, and each method would return its generic failure.
        /// </summary>
        public bool TryInitialize(out string errorMessage)
        {
            errorMessage = null;

            // On an invalid configuration the client is left without a base address and the
            // configuration's own message is passed out.
            if (!m_Configuration.IsValid)
            {
                errorMessage = LicensingServiceConfiguration.InvalidErrorMessage;
                return false;
            }

            // HttpClient only allows its base address to change before the first request is sent,
            // so this call has to come before any lease or session call.
            m_HttpClient.BaseAddress = m_Configuration.LicensingServiceBaseUrl;
            return true;
        }

        public async Task<Result<LicenseLease>> AcquireFloatingLease(ProductType productType)
        {
            // The client context is built outside the try, so an exception from the context
            // provider propagates to the caller instead of becoming a failed Result.
            using var requestContent = HttpExtensions.CreateJsonRequestContent(GetClientContext());
            try
            {
                string route = "/v1/license/floating";

                // Query string examples: toolset "T" with a known product type gives
                // "?toolset=T&productType=X"; no toolset gives "?productType=X"; no toolset and
                // Unknown leaves the bare route.
                var toolset = m_Configuration.Toolset;
                if (!String.IsNullOrEmpty(toolset))
                {
                    route += $"?toolset={toolset}";
                    if (productType != ProductType.Unknown)
                    {
                        route += $"&productType={productType}";
                    }
                }
                else
                {
                    if (productType != ProductType.Unknown)
                    {
                        route += $"?productType={productType}";
                    }
                }

                var uri = new Uri(route, UriKind.Relative);
                var response = await m_HttpClient.PostAsync(uri, requestContent);
                // A non-success status falls through to the generic failure below without logging
                // the status code.
                if (response.IsSuccessStatusCode)
                {
                    var leaseData = await response.Content.ReadAsAsync<LicenseLease>();
                    m_Logger.LogInformation(
                        @"AcquireFloatingLease state: ""{State}"" with token: ""{LeaseToken}"" expires at: ""{ExpirationTime:O}"" (in local time: ""{ExpirationTimeLocal:O}"")",
                        leaseData.State,
                        leaseData.LeaseToken,
                        leaseData.ExpirationTime,
                        leaseData.ExpirationTime.ToLocalTime());
                    // Only the acquire paths compare the server Date header with the local clock;
                    // renew does not.
                    LogIfServerTimeIsOutOfSync(response.Headers.Date);
                    return Result.Ok(leaseData);
                }
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to acquire floating lease");
            }

            return Result.Fail<LicenseLease>("Failed to acquire floating lease");
        }

        /// <summary>
        /// Warns only when the header is present and the absolute difference exceeds
        /// Constants.ServerTimeOutOfSyncLimit, so a server clock that is ahead and one that is
        /// behind are treated the same.
        /// </summary>
        private void LogIfServerTimeIsOutOfSync(DateTimeOffset? serverDateTimeOffset)
        {
            if (!serverDateTimeOffset.HasValue)
                return;

            var nowLocalTime = DateTimeOffset.Now;
            // Subtracting from a nullable gives a nullable; .Value is only reached because the
            // early return already ruled out a missing header.
            var timeDifference = serverDateTimeOffset - nowLocalTime;
            if (timeDifference.Value.Duration() > Constants.ServerTimeOutOfSyncLimit)
            {
                m_Logger.LogWarning("Server and client clocks are out of sync. Sync to avoid issues with floating licenses. Server time: {ServerDateTimeOffset}, Client time: {ClientTimeOffset}", serverDateTimeOffset.Value.ToUniversalTime(), nowLocalTime.ToUniversalTime());
            }
        }

        /// <summary>
        /// Sends a HEAD request and turns the status into a result: 2xx means supported, 404 not
        /// supported, 403 not allowed, 412 server unhealthy. Any other status or exception gives
        /// BorrowSupportCheckFailed.
        /// </summary>
        public async Task<Result> IsBorrowSupported()
        {
            try
            {
                var uri = new Uri("/v1/license/borrow", UriKind.Relative);
                using var request = new HttpRequestMessage(HttpMethod.Head, uri);
                var response = await m_HttpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    m_Logger.LogInformation("License borrow is supported");
                    return Result.Ok();
                }

                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    m_Logger.LogInformation(BorrowNotSupported);
                    return Result.Fail(BorrowNotSupported);
                }

                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    m_Logger.LogInformation(BorrowNotAllowed);
                    return Result.Fail(BorrowNotAllowed);
                }

                if (response.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    m_Logger.LogInformation(ServerNotHealthy);
                    return Result.Fail(ServerNotHealthy);
                }

                // Only this unmapped-status path logs the actual code, as a warning.
                m_Logger.LogWarning("Failed to check for license borrow support - Server response status code: {ResponseStatusCode}", response.StatusCode);
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to check for license borrow support");
            }

            return Result.Fail(BorrowSupportCheckFailed);
        }

        /// <summary>
        /// The result carries the HTTP status: the success code, the failure response's code, or
        /// 500 when no response was received at all.
        /// </summary>
        public async Task<ResultWithCode<LicenseLease>> AcquireBorrowLease(int days, ProductType productType)
        {
            using var requestContent = HttpExtensions.CreateJsonRequestContent(GetClientContext());
            HttpResponseMessage response = null;
            string errorDetail = null;
            try
            {
                // Unlike the floating route, toolset is always in the query, even when it is empty
                // or null, and days is passed through as given.
                var route = $"/v1/license/borrow?days={days}&toolset={m_Configuration.Toolset}";
                if (productType != ProductType.Unknown)
                {
                    route += $"&productType={productType}";
                }

                var uri = new Uri(route, UriKind.Relative);
                response = await m_HttpClient.PostAsync(uri, requestContent);

                if (response.IsSuccessStatusCode)
                {
                    var leaseData = await response.Content.ReadAsAsync<LicenseLease>();
                    m_Logger.LogInformation(
                        @"AcquireBorrowLease state: ""{State}"" with token: ""{LeaseToken}"" expires at: ""{ExpirationTime:O}"" (in local time: ""{ExpirationTimeLocal:O}"")",
                        leaseData.State,
                        leaseData.LeaseToken,
                        leaseData.ExpirationTime,
                        leaseData.ExpirationTime.ToLocalTime());
                    LogIfServerTimeIsOutOfSync(response.Headers.Date);
                    return Result.Ok(leaseData, (int)response.StatusCode);
                }

                // On failure the body is read as ProblemDetails to build "Title - Detail". If that
                // read throws, the catch logs it and errorDetail stays null, so the default
                // message is used with the response's own status.
                var problemDetail = await response.Content.ReadAsAsync<ProblemDetails>();
                errorDetail = $"{problemDetail.Title} - {problemDetail.Detail}";
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to acquire borrow lease");
            }

            // A null response means the exception happened before the server answered, so 500 is
            // reported; otherwise the real status is kept.
            return Result.Fail<LicenseLease>((int)(response?.StatusCode ?? HttpStatusCode.InternalServerError), errorDetail ?? "Could not acquire borrow lease.");
        }

        public async Task<Result<LicenseLease>> RenewFloatingLease(string leaseToken)
        {
            using var requestContent = HttpExtensions.CreateJsonRequestContent(GetClientContext());
            try
            {
                using var response = await m_HttpClient.PutAsync(GetFloatingLeaseRoute(leaseToken), requestContent);
                if (response.IsSuccessStatusCode)
                {
                    var leaseData = await response.Content.ReadAsAsync<LicenseLease>();
                    m_Logger.LogInformation(
                        @"RenewFloatingLease state: ""{State}"" with token: ""{LeaseToken}"" expires at: ""{ExpirationTime:O}"" (in local time: ""{ExpirationTimeLocal:O}"")",
                        leaseData.State,
                        leaseData.LeaseToken,
                        leaseData.ExpirationTime,
                        leaseData.ExpirationTime.ToLocalTime());
                    return Result.Ok(leaseData);
                }
                // 410 Gone is reported as success with an Expired lease (same token,
                // DateTime.MinValue expiry), so callers see a vanished lease as expired and not as
                // a transport failure.
                if (response.StatusCode == HttpStatusCode.Gone)
                {
                    return Result.Ok(new LicenseLease(LicenseLeaseState.Expired, leaseToken, DateTime.MinValue));
                }
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to renew floating lease");
            }

            return Result.Fail<LicenseLease>("Failed to renew floating lease");
        }

        public async Task<Result> ReleaseFloatingLease(string leaseToken)
        {
            // No using here: the content is attached to the request below, and disposing the
            // HttpRequestMessage disposes its content as well.
            var requestContent = HttpExtensions.CreateJsonRequestContent(GetClientContext());

            using var request = new HttpRequestMessage(HttpMethod.Delete, GetFloatingLeaseRoute(leaseToken))
            {
                Content = requestContent
            };
            try
            {
                var response = await m_HttpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                    return Result.Ok();
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to release floating lease");
            }

            return Result.Fail("Failed to release floating lease");
        }

        /// <summary>
        /// Order matters: the local license file is deleted only after the server accepts the
        /// return. A failed delete still fails the result even though the server side has already
        /// released the lease.
        /// </summary>
        public async Task<Result> ReleaseBorrowLease(string leaseToken)
        {
            var requestContent = HttpExtensions.CreateJsonRequestContent(GetClientContext());

            using var request = new HttpRequestMessage(HttpMethod.Delete, GetBorrowLeaseRoute(leaseToken))
            {
                Content = requestContent
            };
            string licenseFilePath;
            // The path is derived from the lease token with the floating license file builder
            // before any network call.
            licenseFilePath = LicensingClientPaths.BuildFloatingLicenseFilePath(leaseToken);

            try
            {
                var response = await m_HttpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    var problemDetail = await response.Content.ReadAsAsync<ProblemDetails>();
                    // If the error body cannot be read as ProblemDetails, that exception lands in
                    // the catch below and yields the generic "See logs" message.
                    return Result.Fail("Failed to return borrow lease: " + problemDetail.Detail);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged here, without the stack trace.
                m_Logger.LogError("Failed to return borrow lease : {Message}", e.Message);
                return Result.Fail("Failed to return borrow lease. See logs for details");
            }

            try
            {
                // File.Delete does not throw when the file is already missing, so an absent local
                // file still counts as a successful return.
                File.Delete(licenseFilePath);
            }
            catch (Exception e)
            {
                m_Logger.LogError("Failed to remove license file: {LicenseFilePath}", licenseFilePath);
                m_Logger.LogError("Exception: {Message}", e.Message);
                return Result.Fail("Fail to return borrow lease. See logs for details");
            }

            return Result.Ok("Borrow returned");
        }

        /// <summary>
        /// Every lease call sends this context as its JSON body, built from the configuration's
        /// client context settings on each call.
        /// </summary>
        private ClientContext GetClientContext()
        {
            return m_ContextProvider.GetClientContext(m_Configuration.ClientContextConfiguration);
        }

        /// <summary>
        /// Both route helpers pass a template, the placeholder name and the token to
        /// Routes.ResolveRoute and wrap the result as a relative URI for the base address.
        /// </summary>
        private static Uri GetFloatingLeaseRoute(string leaseToken)
        {
            return new Uri(Routes.ResolveRoute("/v1/license/floating/{leaseToken}", "leaseToken", leaseToken), UriKind.Relative);
        }

        private static Uri GetBorrowLeaseRoute(string leaseToken)
        {
            return new Uri(Routes.ResolveRoute("/v1/license/borrow/{leaseToken}", "leaseToken", leaseToken), UriKind.Relative);
        }

        /// <summary>
        /// Posts the session guid and organisation id. On success the raw response body stream is
        /// returned for the caller to read; on failure Stream.Null is returned so the value is
        /// never null.
        /// </summary>
        public async Task<Result<Stream>> ActivateLicenseSession(string orgId, string sessionId)
        {
            var info = new Dictionary<string, string>()
            {
                { "guid", sessionId },
                { "orgId", orgId }
            };
            using var requestContent = HttpExtensions.CreateJsonRequestContent(info);
            try
            {
                var response = await m_HttpClient.PostAsync(new Uri("/v1/activation/session", UriKind.Relative), requestContent).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return Result.Ok(await response.Content.ReadAsStreamAsync().ConfigureAwait(false));
                }
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to activate licensing session");
            }

            return Result.Fail("Failed to activate license session", Stream.Null);
        }

        public async Task<Result> TryUpdateProductName(string productName)
        {
            var clientContext = GetClientContext();
            // The whole client context is also embedded as a JSON string value inside this JSON
            // body, next to its separate identifier fields.
            var content = new Dictionary<string, string>
            {
                { "productName", productName },
                { "UserIdentifier", clientContext.UserIdentifier},
                { "MachineIdentifier", clientContext.MachineIdentifier},
                { "HashedUserIdentifier", CalculateHashedUserIdentifier(clientContext.UserIdentifier)},
                { "ClientContext", JsonConvert.SerializeObject(clientContext)}
            };
            using var requestContent = HttpExtensions.CreateJsonRequestContent(content);
            try
            {
                var response = await m_HttpClient.PostAsync(new Uri("/v1/report/usage/products", UriKind.Relative), requestContent).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return Result.Ok();
                }
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to update productName");
            }

            return Result.Fail("Failed to update productName");
        }

        /// <summary>
        /// Produces the SHA-256 of the UTF-8 bytes as lowercase hex: 32 bytes give a 64-character
        /// string, two characters per byte.
        /// </summary>
        private string CalculateHashedUserIdentifier(string userIdentifier)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Compute hash- returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(userIdentifier));

                // Convert byte array to a string   
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    stringBuilder.Append(bytes[i].ToString("x2"));
                }

                return stringBuilder.ToString();
            }
        }

        public async Task<Result> DestroyLicenseSession(string sessionId)
        {
            try
            {
                // The session id is appended directly to the path; a failure message includes it
                // so the log shows which session was not removed.
                var response = await m_HttpClient.DeleteAsync(new Uri("/v1/activation/session/" + sessionId, UriKind.Relative)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return Result.Ok();
                }
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to destroy licensing session");
            }

            return Result.Fail("Failed to destroy session " + sessionId);
        }

        /// <summary>
        /// Plain GET with no body and no client context; like ActivateLicenseSession it returns the
        /// body stream or Stream.Null.
        /// </summary>
        public async Task<Result<Stream>> GetEntitlements()
        {
            try
            {
                var response = await m_HttpClient.GetAsync(new Uri("/v1/activation/entitlements/license", UriKind.Relative));
                if (response.IsSuccessStatusCode)
                {
                    return Result.Ok(await response.Content.ReadAsStreamAsync());
                }
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to getting entitlements list from remote");
            }

            return Result.Fail("Failed to get entitlements", Stream.Null);
        }

        /// <summary>
        /// Stores the token in static HeaderHttpHandler state, so it applies process-wide and not
        /// only to this instance's HttpClient. An explicit token wins; otherwise it is read from
        /// the hub user directory.
        /// </summary>
        public Result SetupHttpClientAccessToken(string accessToken = null)
        {
            if (accessToken != null)
            {
                // Trailing whitespace such as a newline is trimmed, and the token is paired with
                // DateTime.UnixEpoch, as in the file branch.
                HeaderHttpHandler.TokenInfo = new ValueTuple<string, DateTime>(accessToken.TrimEnd(), DateTime.UnixEpoch);
            }
            else
            {
                var filename = Path.Combine(QuabeviaPaths.HubUserDirectory, AccessTokenFileName);

                // Missing file is a failure without logging; the path is included in the message.
                if (!File.Exists(filename))
                {
                    return Result.Fail($"Access token file doesn't exist: {filename}");
                }

                try
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {

                        var token = sr.ReadLine();
                        // Drops the first and last character of the first line, e.g. a 7-character
                        // line yields the 5 characters from index 1. An empty file gives a null
                        // token, stored as is. A one-character line makes Substring throw, which
                        // the general catch below turns into a failure.
                        accessToken = token?.Substring(1, token.Length - 2);
                        HeaderHttpHandler.TokenInfo = new ValueTuple<string, DateTime>(accessToken, DateTime.UnixEpoch);
                    }
                }
                catch (IOException e)
                {
                    m_Logger.LogError(e, "I/O Exception caught while trying to read access token file: {FileName}", filename);
                    return Result.Fail($"Can not read access token file: {filename}");
                }
                catch (Exception e)
                {
                    m_Logger.LogError(e, "Exception caught while trying to read access token file: {FileName}", filename);
                    return Result.Fail($"Can not read access token file: {filename}");
                }
            }
            return Result.Ok();
        }

        /// <summary>
        /// Returns a new random GUID on each call, uses no instance state, and sends no request.
        /// </summary>
        public Guid GenerateSessionId()
        {
            return Guid.NewGuid();
        }
    }
}
