/*
 * Wraps the licensing service's HTTP API. Each public call builds an endpoint from one of four
 * configured base URLs plus a route, creates a request that asks for JSON or XML, and passes it to
 * the central SendRequest. SendRequest adds the optional test header and a bearer token, sends the
 * request, and turns most outcomes into a Result that carries a code instead of throwing. It reads
 * failure bodies as problem-details or error-message JSON and maps ULF transaction errors onto
 * activation codes. SendXmlRequest either returns XML replies as a raw stream or deserializes them
 * into the requested type.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quabevia.Licensing.Genesis.Authentication;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Genesis
{
    public class GenesisClient : IGenesisClient
    {
        /// <summary>
        /// Routes are appended with SetOrAppendPath, so their leading slash does not drop an
        /// existing base path; the IRS format takes the user ID at {0}.
        /// </summary>
        public static class Routes
        {
            public const string UserInfo = "/api/users/me";
            public const string UserIrsOptOutStatusFormat = "/v1/users/{0}/ccpa/irs/opt";
            public const string UserSeats = "/licenses/v1/seats";
            public const string UserContext = "/licenses/v1/context";
            public const string UlfUpdatePoll = "/update/poll";
            public const string UlfTransaction = "/api/transactions";
            public const string UlfLicense = "/license.fcgi";
        }

        private const string k_ContentTypeApplicationProblemJson = "application/problem+json";
        private const string k_ContentTypeApplicationJson = "application/json";
        private const string k_ContentTypeTextXml = "text/xml";

        /// <summary>
        /// Header sent with the value "true" when a caller passes customizeHeader.
        /// </summary>
        private const string k_TestClientHeader = "sc-test-client";
        private readonly HttpClient m_HttpClient;
        private readonly IGenesisConfiguration m_GenesisConfiguration;
        private readonly IAuthenticationTokenProvider m_AuthenticationTokenProvider;

        /// <summary>
        /// Satisfies the new() constraint on GenesisClientFactory&lt;T&gt;; a client built this way
        /// has no HTTP client, configuration or token provider set.
        /// </summary>
        public GenesisClient() { }

        public GenesisClient(HttpClient httpClient, IGenesisConfiguration genesisConfiguration, IAuthenticationTokenProvider authenticationTokenProvider) : this()
        {
            m_HttpClient = httpClient;
            m_GenesisConfiguration = genesisConfiguration;
            m_AuthenticationTokenProvider = authenticationTokenProvider;
        }

        Uri GetCoreApiEndpoint(string path)
        {
            return new UriBuilder(m_GenesisConfiguration.CoreBaseUrl).SetOrAppendPath(path).Uri;
        }

        Uri GetLicenseApiEndpoint(string path)
        {
            return new UriBuilder(m_GenesisConfiguration.LicenseBaseUrl).SetOrAppendPath(path).Uri;
        }

        Uri GetActivationApiEndpoint(string path)
        {
            return new UriBuilder(m_GenesisConfiguration.ActivationBaseUrl).SetOrAppendPath(path).Uri;
        }

        Uri GetIdentityApiEndpoint(string path)
        {
            return new UriBuilder(m_GenesisConfiguration.IdentityBaseUrl).SetOrAppendPath(path).Uri;
        }

        /// <summary>
        /// A query-only relative reference keeps the base path: orgId "abc" gives
        /// .../licenses/v1/seats?orgId=abc, while a null or empty orgId leaves the URL without a
        /// query.
        /// </summary>
        private Uri GetSeatsApiEndpoint(string orgId)
        {
            var uri = GetLicenseApiEndpoint(Routes.UserSeats);
            if (!string.IsNullOrEmpty(orgId))
            {
                return new Uri(uri, "?orgId=" + orgId);
            }

            return uri;
        }

        private Uri GetIRSOptOutApiEndpoint(string userId)
        {
            // This throw happens before SendRequest's try block, so GetIrsOptOutStatus reports a
            // missing user ID as a faulted task, not as a failed Result.
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentException("Parameter can not be null or empty", nameof(userId));
            }
            var path = string.Format(Routes.UserIrsOptOutStatusFormat, userId);
            return GetIdentityApiEndpoint(path);
        }

        private Uri GetUlfTransactionEndpoint(string txId)
        {
            // The transaction ID becomes its own path segment: txId "t1" gives
            // .../api/transactions/t1.
            return new UriBuilder(GetLicenseApiEndpoint(Routes.UlfTransaction)).SetOrAppendPath(txId).Uri;
        }

        private static HttpRequestMessage CreateRequestForStreamXmlResponse(HttpMethod method, Uri url)
        {
            return new HttpRequestMessage(method, url)
            {
                Headers = {Accept = {MediaTypeWithQualityHeaderValue.Parse(k_ContentTypeTextXml)}},
            };
        }

        private static HttpRequestMessage CreateRequestForJsonResponse(HttpMethod method, Uri url)
        {
            return new HttpRequestMessage(method, url)
            {
                Headers = { Accept = {MediaTypeWithQualityHeaderValue.Parse(k_ContentTypeApplicationJson)}},
            };
        }

        public async Task<Result<UserInfo>> GetUserInfo(bool customizeHeader = false)
        {
            var request = CreateRequestForJsonResponse(HttpMethod.Get, GetCoreApiEndpoint(Routes.UserInfo));
            return await SendRequest<UserInfo>(request, customizeHeader: customizeHeader);
        }

        public async Task<Result<UserIRSOptStatus>> GetIrsOptOutStatus(string userId, bool customizeHeader = false)
        {
            var request = CreateRequestForJsonResponse(HttpMethod.Get, GetIRSOptOutApiEndpoint(userId));
            return await SendRequest<UserIRSOptStatus>(request, customizeHeader: customizeHeader);
        }

        public Task<ResultWithCode<ActivationManagementResponse>> UpdateActivations(ActivationManagementRequest request)
        {
            // The request is sent as camel-case JSON through the JSON overload, which doesn't pass
            // requiresToken, so a bearer token is always attached.
            return SendRequest<ActivationManagementResponse>(HttpMethod.Patch, GetLicenseApiEndpoint(Routes.UserSeats), request);
        }

        public async Task<ResultWithCode<Stream>> UpdateLicenses(UpdateLicenseRequest request, bool customizeHeader = false)
        {
            // Asks for XML but posts JSON; the reply comes back as an undecoded stream.
            using var httpRequest = CreateRequestForStreamXmlResponse(HttpMethod.Post, GetLicenseApiEndpoint(Routes.UserContext));
            await httpRequest.SetJsonContent(request);
            return await SendRequest<Stream>(httpRequest, customizeHeader: customizeHeader);
        }

        public Task<ResultWithCode<GetSeatsResponse>> GetSeats(GetSeatsRequest request)
        {
            // Only orgId is read from the request object, and no body is sent because the payload
            // stays null.
            return SendRequest<GetSeatsResponse>(HttpMethod.Get, GetSeatsApiEndpoint(request.orgId));
        }

        /// <summary>
        /// Send ULF License data for activating and deactivating licenses
        /// </summary>
        public Task<ResultWithCode<LicenseResponse>> SendLicenseData(Stream license, LicenseCommand licenseCommand, string txId)
        {
            // The :D format writes the command's number, so NEW with txId "t1" gives the query
            // cmd=9&tx_id=t1.
            var endpointBuilder = new UriBuilder(GetLicenseApiEndpoint(Routes.UlfUpdatePoll))
            {
                Query = $"cmd={licenseCommand:D}" + "&tx_id=" + txId
            };

            // Only the NEW (Activate) command sends a bearer token; UPDATE and RETURN go out
            // without one.
            bool requiresToken = licenseCommand == LicenseCommand.NEW;
            return SendXmlRequest<LicenseResponse>(HttpMethod.Post, endpointBuilder.Uri, requiresToken, license);
        }

        /// <summary>
        /// Begin the license transaction
        /// </summary>
        public Task<ResultWithCode<UlfLicenseTransactionResponse>> BeginUlfLicenseTransaction(UlfLicenseTransactionRequest request, string txId)
        {
            return SendRequest<UlfLicenseTransactionResponse>(HttpMethod.Put, GetUlfTransactionEndpoint(txId), request);
        }

        /// <summary>
        /// Get the activated or deactivated ULF License
        /// </summary>
        public Task<ResultWithCode<Stream>> GetUlfLicense(Stream license, LicenseCommand licenseCommand, string txId, string rxId, bool customizeHeader = false)
        {
            // Same command numbering with upper-case keys, sent to the activation base URL: RETURN
            // with "t1" and "r1" gives CMD=3&TX=t1&RX=r1.
            var endpointBuilder = new UriBuilder(GetActivationApiEndpoint(Routes.UlfLicense))
            {
                Query = $"CMD={licenseCommand:D}" + "&TX=" + txId + "&RX=" + rxId
            };

            bool requiresToken = licenseCommand == LicenseCommand.NEW;

            return SendXmlRequest<Stream>(HttpMethod.Post, endpointBuilder.Uri, requiresToken, license, customizeHeader);
        }

        protected async Task<ResultWithCode<TResponse>> SendRequest<TResponse>(HttpMethod method, Uri url, object payload = null, bool customizeHeader = false) where TResponse : class
        {
            using var request = CreateRequestForJsonResponse(method, url);

            // A null payload leaves the request without content, because CreateJsonContent returns
            // null for it.
            await request.SetJsonContent(payload);
            return await SendRequest<TResponse>(request, customizeHeader: customizeHeader);
        }

        protected async Task<ResultWithCode<TResponse>> SendXmlRequest<TResponse>(HttpMethod method, Uri url, bool requiresToken = true, Stream payload = null, bool customizeHeader = false) where TResponse : class
        {
            using var request = CreateRequestForStreamXmlResponse(method, url);

            request.SetXmlContent(payload);
            // When TResponse is Stream, the raw body is returned and the caller owns it; any other
            // type is fetched as a stream and deserialized below.
            if (typeof(TResponse).IsAssignableFrom(typeof(Stream)))
            {
                return await SendRequest<TResponse>(request, requiresToken, customizeHeader);
            }

            var response = await SendRequest<Stream>(request, requiresToken, customizeHeader);
            if (!response.Success)
            {
                // Passes on the original code and message, so an HTTP or token failure isn't
                // reported as an XML error.
                return Result.Fail<TResponse>(response.Code, response.Error);
            }

            try
            {
                var serializer = new XmlSerializer(typeof(TResponse));
                // The reply stream is read here and disposed, which frees its connection.
                using var responseStream = response.Value;
                return Result.Ok(serializer.Deserialize(responseStream) as TResponse, response.Code);
            }
            catch (Exception e)
            {
                // 1500 marks a client-side failure, here an XML body that doesn't fit TResponse;
                // SendRequest uses the same code for exceptions.
                return Result.Fail<TResponse>(1500, $"An error occured while deserializing an XML response for type {typeof(TResponse)}: {e.Message}");
            }
        }

        /// <summary>
        /// Shared send path for every call; requiresToken defaults to true, so only the ULF XML
        /// calls with a command other than NEW skip the token.
        /// </summary>
        protected async Task<ResultWithCode<T>> SendRequest<T>(HttpRequestMessage request, bool requiresToken = true, bool customizeHeader = false) where T : class
        {
            try
            {
                // Headers are set on the request, not on the shared HttpClient, so concurrent calls
                // do not see each other's test header or token.
                if (customizeHeader)
                {
                    request.Headers.Add(k_TestClientHeader, "true");
                }

                if (requiresToken)
                {
                    // A failed token fetch stops here with 401 and the provider's error, and no
                    // request is sent.
                    var token = await m_AuthenticationTokenProvider.GetAuthToken();
                    if (!token.Success)
                    {
                        return Result.Fail<T>(401, token.Error);
                    }
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Value.AccessToken);
                }

                // ResponseHeadersRead returns once the headers arrive, so the success body is
                // still unread and a Stream result reads straight from the connection.
                var response = await m_HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    string message = $"Request ({request.Method} {request.RequestUri}) failed [{response.StatusCode:D} {response.ReasonPhrase}]";
                    if (response.Content is not null)
                    {
                        // The error body is read as text once and reused by both parsers and by
                        // the fallback message.
                        var contentString = await response.Content.ReadAsStringAsync();
                        if (response.Content.Headers.ContentType?.MediaType == k_ContentTypeApplicationProblemJson)
                        {
                            try
                            {
                                var problem = JsonConvert.DeserializeObject<ProblemDetails>(contentString);
                                // Details count only if Title or Detail holds text. The code is
                                // then the errorCode extension when present, else Status: Title
                                // "Bad", Detail "x" and errorCode "42" give code 42 with message
                                // "Bad: x". A non-numeric errorCode throws FormatException, which
                                // the outer catch turns into 1500.
                                if (!string.IsNullOrWhiteSpace(problem?.Title + problem?.Detail))
                                {
                                    return Result.Fail<T>(problem.Extensions.ContainsKey("errorCode")
                                        ? int.Parse(problem.Extensions["errorCode"].ToString())
                                        : problem.Status, problem.Title + ": " + problem.Detail);
                                }
                            }
                            catch (JsonException)
                            {
                                message += " (unable to deserialize problem details)";
                            }
                        }
                        else if (response.Content.Headers.ContentType?.MediaType == k_ContentTypeApplicationJson)
                        {
                            try
                            {
                                var errorMessage = JsonConvert.DeserializeObject<ErrorMessage>(contentString);
                                if (errorMessage?.FullMessages?.Length > 0)
                                {
                                    int errorCode = (int)response.StatusCode;
                                    // Only ULF transaction replies have their code remapped from
                                    // the message texts.
                                    if (typeof(T) == typeof(UlfLicenseTransactionResponse))
                                    {
                                        errorCode = ConvertUlfLicenseErrorCode(response.StatusCode, errorMessage.FullMessages);
                                    }

                                    return Result.Fail<T>(errorCode, string.Join(", ", errorMessage.FullMessages));
                                }
                            }
                            catch (JsonException)
                            {
                                message += " (unable to deserialize error message)";
                            }
                        }
                        // Reached only when the body gave no structured error; the raw body text
                        // goes after any parse note.
                        message += ": " + contentString;
                    }

                    // Dropping the cached token makes the next call fetch a new one; a 401 whose
                    // body gave a structured error has already returned and doesn't reach this
                    // point.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        m_AuthenticationTokenProvider.ClearAuthToken();
                    }

                    // Bad gateway, service unavailable and gateway timeout (502, 503, 504) fail
                    // with an extra false argument that other HTTP failures don't pass.
                    if (response.StatusCode == System.Net.HttpStatusCode.BadGateway
                        || response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable
                        || response.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
                    {
                        return Result.Fail<T>((int)response.StatusCode, message, false);
                    }

                    return Result.Fail<T>((int)response.StatusCode, message);
                }

                if (response.Content is null)
                {
                    return Result.Ok<T>(null, (int)response.StatusCode);
                }

                if (typeof(T).IsAssignableFrom(typeof(Stream)))
                {
                    return Result.Ok(await response.Content.ReadAsStreamAsync() as T, (int)response.StatusCode);
                }

                // Success bodies are parsed with JsonConvert's default settings, not with the
                // camel-case serializer that writes request bodies.
                return Result.Ok(JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()), (int)response.StatusCode);
            }
            catch (Exception e)
            {
                // Any exception, network failures and timeouts included, becomes code 1500 with
                // the same false argument as the gateway failures.
                return Result.Fail<T>(1500, "Internal Client Error: " + e.Message, false);
            }
        }

        /// <summary>
        /// Used only for 422 replies. Messages are checked in order and the first one matching any
        /// rule decides, exact phrases before substrings: "serial has reached the maximum number of
        /// activations." maps to MaximumNumberSeatsActivatedReached. A 422 with no match, or any
        /// other status, returns the status number.
        /// </summary>
        private int ConvertUlfLicenseErrorCode(System.Net.HttpStatusCode responseStatusCode, string[] errorMessageFullMessages)
        {
            if (responseStatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
            {
                foreach (var errorMessage in errorMessageFullMessages)
                {
                    if (errorMessage == "serial is invalid" || errorMessage == "serial invalid")
                    {
                        return (int)ActivationErrorCodes.InvalidLicenseOrInstallation;
                    }
                    else if (errorMessage == "serial is not assigned to you, please contact the owner of the organization.")
                    {
                        return (int)ActivationErrorCodes.NotAssignedToUser;
                    }
                    else if (errorMessage == "serial has reached the maximum number of activations.")
                    {
                        return (int)ActivationErrorCodes.MaximumNumberSeatsActivatedReached;
                    }
                    else if (errorMessage.Contains("valid from"))
                    {
                        return (int)ActivationErrorCodes.ActivationOutsideOfAllowedTimeFrame;
                    }
                    else if (errorMessage.Contains("expired on"))
                    {
                        return (int)ActivationErrorCodes.LicenseAndNumberOfSeatsExpired;
                    }
                    else if (errorMessage.Contains("was activated manually"))
                    {
                        return (int)ActivationErrorCodes.SerialNumberActivatedManually;
                    }
                    else if (errorMessage.Contains("can't be used from this IP address"))
                    {
                        return (int)ActivationErrorCodes.IpNotAuthorized;
                    }
                }
            } 

            return (int)responseStatusCode;
        }
    }

    /// <summary>
    /// Implementations built through GenesisClientFactory also need a parameterless constructor and
    /// one taking HttpClient, configuration and token provider.
    /// </summary>
    public interface IGenesisClient
    {
        Task<Result<UserInfo>> GetUserInfo(bool customizeHeader = false);
        Task<ResultWithCode<ActivationManagementResponse>> UpdateActivations(ActivationManagementRequest request);
        Task<ResultWithCode<Stream>> UpdateLicenses(UpdateLicenseRequest request, bool customizeHeader = false);
        Task<ResultWithCode<GetSeatsResponse>> GetSeats(GetSeatsRequest request);
        Task<ResultWithCode<LicenseResponse>> SendLicenseData(Stream license, LicenseCommand licenseCommand, string txId);
        Task<ResultWithCode<UlfLicenseTransactionResponse>> BeginUlfLicenseTransaction(UlfLicenseTransactionRequest request, string txId);
        Task<ResultWithCode<Stream>> GetUlfLicense(Stream license, LicenseCommand licenseCommand, string txId, string rxId, bool customizeHeader = false);
        Task<Result<UserIRSOptStatus>> GetIrsOptOutStatus(string userId, bool customizeHeader = false);
    }

    public enum LicenseCommand : ushort
    {
        UPDATE = 0x02,
        RETURN = 0x03,
        NEW = 0x09,
        // The names the client uses for the same three commands; the numbers sent stay 9, 2 and 3.
        Activate = NEW, Update = UPDATE, Return = RETURN
    }
}
