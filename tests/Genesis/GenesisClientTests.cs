/*
 * Drives GenesisClient against a LoopbackServer so that each test can check both what the client
 * makes of an HTTP reply and the exact request it sent. Every test builds the client from Config,
 * which points all Genesis base URLs at one server, so the recorded path alone tells the endpoints
 * apart. Token providers are swapped in to control the Authorization header. ExternalTokenProvider
 * supplies a fixed token, and HeldTokenProvider stalls the first token request so that two calls
 * overlap.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Genesis.Authentication;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Xunit;

namespace Quabevia.Licensing.Tests.Genesis
{
    public class GenesisClientTests
    {
        /// <summary>
        /// All URLs share the server's base URL, which ends in a slash, so "core", "license" and
        /// the others become top-level path segments; it is internal static so TokenTests can reuse
        /// it.
        /// </summary>
        internal static GenesisConfiguration Config(string baseUrl) => new GenesisConfiguration
        {
            AuthenticationUrl = baseUrl + "core/api/login",
            ClientId = "local-client",
            CoreBaseUrl = baseUrl + "core",
            LicenseBaseUrl = baseUrl + "license",
            ActivationBaseUrl = baseUrl + "activation",
            IdentityBaseUrl = baseUrl + "identity",
        };

        [Theory]
        // problem+json: the errorCode extension wins over the status field.
        [InlineData(404, "application/problem+json", "{\"title\":\"Not Found\",\"detail\":\"No activation\",\"status\":404,\"errorCode\":404005}", 404005, "Not Found: No activation", true)]
        // problem+json without errorCode: the status field of the body, not the HTTP status.
        [InlineData(400, "application/problem+json", "{\"title\":\"Forbidden\",\"detail\":\"Refused\",\"status\":403}", 403, "Forbidden: Refused", true)]
        // problem+json without title and detail: the generic message with the raw body.
        [InlineData(400, "application/problem+json", "{\"status\":400}", 400, "failed [400 Bad Request]: {\"status\":400}", true)]
        // A gateway error is returned as retryable.
        [InlineData(503, "text/plain", "down", 503, "failed [503 Service Unavailable]: down", false)]
        public async Task Failed_update_gives_code_and_message_from_the_reply(int status, string contentType, string body, int expectedCode, string expectedMessage, bool nonRetryable)
        {
            using var server = new LoopbackServer(_ => (status, contentType, body));
            var client = new GenesisClient(new HttpClient(), Config(server.BaseUrl), new ExternalTokenProvider("tok"));

            // The machine id goes in through the Context dictionary and is checked in the posted
            // JSON below.
            var result = await client.UpdateLicenses(new UpdateLicenseRequest { Context = new Dictionary<string, string> { ["machineId"] = "m1" } });

            Assert.False(result.Success);
            Assert.Equal(expectedCode, result.Code);
            // Contains is used rather than Equal, so Error may carry more text around the expected
            // message.
            Assert.Contains(expectedMessage, result.Error);
            Assert.Equal(nonRetryable, result.NonRetryable);
            var request = Assert.Single(server.Requests);
            Assert.Equal("POST /license/licenses/v1/context", request.Method + " " + request.PathAndQuery);
            Assert.Equal("Bearer tok", request.Authorization);
            // The dictionary is expected under a lowercase "context" key in the request body.
            Assert.Equal("m1", (string)JObject.Parse(request.Body)["context"]["machineId"]);
        }

        /// <summary>
        /// Each reply is a 422 with full_messages. The two known messages turn into activation
        /// error codes, any other message keeps the HTTP status as Code, and Error is always the
        /// message itself.
        /// </summary>
        [Theory]
        [InlineData("serial has reached the maximum number of activations.", (int)ActivationErrorCodes.MaximumNumberSeatsActivatedReached)]
        [InlineData("serial expired on 2026-01-01", (int)ActivationErrorCodes.LicenseAndNumberOfSeatsExpired)]
        [InlineData("something else", 422)]
        public async Task Refused_transaction_maps_message_to_activation_error_code(string message, int expectedCode)
        {
            using var server = new LoopbackServer(_ => (422, "application/json", "{\"errors\":{},\"full_messages\":[\"" + message + "\"]}"));
            var client = new GenesisClient(new HttpClient(), Config(server.BaseUrl), new ExternalTokenProvider("tok"));

            // The transaction id becomes the last path segment of the PUT, and the serial sits
            // nested under transaction.serial.serial_number in the body.
            var result = await client.BeginUlfLicenseTransaction(UlfLicenseTransactionRequest.ForProLicense("SN-1"), "tx1");

            Assert.Equal(expectedCode, result.Code);
            Assert.Equal(message, result.Error);
            var request = Assert.Single(server.Requests);
            Assert.Equal("PUT /license/api/transactions/tx1", request.Method + " " + request.PathAndQuery);
            Assert.Equal("SN-1", (string)JObject.Parse(request.Body)["transaction"]["serial"]["serial_number"]);
        }

        /// <summary>
        /// The same 401 is answered twice. The request count and the provider's state after both
        /// calls show whether the client cleared the token.
        /// </summary>
        [Theory]
        // A plain 401 clears the external token, so the next call fails with 401 without a request.
        [InlineData("text/plain", "denied", true)]
        // A structured 401 is returned before that step and keeps the token.
        [InlineData("application/problem+json", "{\"title\":\"Unauthorized\",\"detail\":\"expired\",\"status\":401}", false)]
        public async Task Unauthorized_reply_clears_an_external_token_on_the_generic_path(string contentType, string body, bool cleared)
        {
            using var server = new LoopbackServer(_ => (401, contentType, body));
            var provider = new ExternalTokenProvider("tok");
            var client = new GenesisClient(new HttpClient(), Config(server.BaseUrl), provider);

            // The reply is cast to ResultWithCode to read its Code.
            var first = (ResultWithCode<UserInfo>)await client.GetUserInfo();
            var second = (ResultWithCode<UserInfo>)await client.GetUserInfo();

            Assert.Equal(401, first.Code);
            Assert.Equal(401, second.Code);
            // After a plain 401 the provider no longer gives a token, which is why the second call
            // never reaches the server: one request instead of two.
            Assert.Equal(cleared, !(await provider.GetAuthToken()).Success);
            Assert.Equal(cleared ? 1 : 2, server.Requests.Count);
        }

        /// <summary>Holds the first token request until the test releases it.</summary>
        sealed class HeldTokenProvider : IAuthenticationTokenProvider
        {
            /// <summary>
            /// The test completes this to let the first GetAuthToken call return.
            /// </summary>
            public readonly TaskCompletionSource Release = new();
            int m_Calls;

            public async Task<Result<AuthenticationToken>> GetAuthToken()
            {
                // Interlocked keeps the count exact if calls arrive at once. Only call number 1
                // waits; later calls return at once with the same token.
                if (Interlocked.Increment(ref m_Calls) == 1)
                    await Release.Task;
                return Result.Ok(new AuthenticationToken { AccessToken = "tok" });
            }

            /// <summary>
            /// Does nothing, so this provider never loses its token.
            /// </summary>
            public void ClearAuthToken() { }
        }

        /// <summary>
        /// Checks that a header asked for by one call is sent only on that call's request, and that
        /// both requests carry the bearer token.
        /// </summary>
        [Fact]
        public async Task Concurrent_calls_keep_their_own_headers()
        {
            using var server = new LoopbackServer(_ => (200, "application/json", "{}"));
            var provider = new HeldTokenProvider();
            var client = new GenesisClient(new HttpClient(), Config(server.BaseUrl), provider);

            // The first call waits for its token while a second call, without the test header, goes out.
            var first = client.GetUserInfo(customizeHeader: true);
            // The first call is still held while this one is awaited, so its request is recorded
            // first and the expected header values run null, then "true".
            await client.GetUserInfo();
            // Only now can the first call get its token and send its request.
            provider.Release.SetResult();
            await first;

            Assert.Equal(new string[] { null, "true" }, server.Requests.Select(r => r.TestClient));
            Assert.All(server.Requests, r => Assert.Equal("Bearer tok", r.Authorization));
        }

        [Fact]
        public async Task Seats_reply_deserializes()
        {
            using var server = new LoopbackServer(_ => (200, "application/json",
                "{\"seats\":[{\"seatId\":\"s1\",\"subscriptionName\":\"Pro\",\"organizationId\":\"o1\",\"organizationName\":\"Org\",\"startDate\":\"2026-01-01\",\"endDate\":\"2027-01-01\",\"activationsLeft\":2,\"isActivatedOnThisMachine\":true}]}"));
            var client = new GenesisClient(new HttpClient(), Config(server.BaseUrl), new ExternalTokenProvider("tok"));

            // orgId is sent as a query parameter on a GET to licenses/v1/seats.
            var result = await client.GetSeats(new GetSeatsRequest { orgId = "42" });

            Assert.True(result.Success);
            Assert.Equal(200, result.Code);
            var seat = Assert.Single(result.Value.Seats);
            // ActivationsLeft is compared as a long (2L) because the tuple element types must
            // match; StartDate is in the reply but not checked.
            Assert.Equal(("s1", "Pro", "o1", "Org", "2027-01-01", 2L, true),
                (seat.SeatId, seat.SubscriptionName, seat.OrganizationId, seat.OrganizationName, seat.EndDate, seat.ActivationsLeft, seat.IsActivatedOnThisMachine));
            Assert.Equal("GET /license/licenses/v1/seats?orgId=42", server.Requests[0].Method + " " + server.Requests[0].PathAndQuery);
        }

        [Theory]
        // The numbers on the wire are 9, 2 and 3; only activation sends the bearer token.
        [InlineData(LicenseCommand.Activate, "cmd=9", "Bearer tok")]
        [InlineData(LicenseCommand.Update, "cmd=2", null)]
        [InlineData(LicenseCommand.Return, "cmd=3", null)]
        public async Task License_data_sends_command_number_and_reads_xml_reply(LicenseCommand command, string expectedQuery, string expectedAuthorization)
        {
            using var server = new LoopbackServer(_ => (200, "text/xml",
                "<Transaction><Survey><Answered>true</Answered></Survey><Rx>rx-1</Rx></Transaction>"));
            var client = new GenesisClient(new HttpClient(), Config(server.BaseUrl), new ExternalTokenProvider("tok"));

            // The stream content is posted unchanged as the body, and the XML reply is read into
            // Rx and Survey.Answered.
            var result = await client.SendLicenseData(new MemoryStream(Encoding.UTF8.GetBytes("<root/>")), command, "tx1");

            Assert.True(result.Success, result.Error);
            Assert.Equal("rx-1", result.Value.Rx);
            Assert.True(result.Value.Survey.Answered);
            var request = Assert.Single(server.Requests);
            // The command number and the transaction id both travel in the query string of
            // update/poll.
            Assert.Equal($"/license/update/poll?{expectedQuery}&tx_id=tx1", request.PathAndQuery);
            Assert.Equal(expectedAuthorization, request.Authorization);
            Assert.Equal("<root/>", request.Body);
        }
    }
}
