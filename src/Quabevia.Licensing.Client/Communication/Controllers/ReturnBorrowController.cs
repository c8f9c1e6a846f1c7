/*
 * Returns a borrowed license lease identified by a lease token, then either falls back to a
 * floating license or refreshes the resolver. The orchestrator performs the return, and its error
 * text is mapped to a status code: 404 for an unknown token, 409 for a non-borrow lease, and 502
 * otherwise. If the request asks for floating fallback, a license for the requested product type
 * is ensured and 201 is returned; without fallback the resolver is updated and 200 is returned.
 * The session id from the pipe context is used only for logging.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    internal class ReturnBorrowController : Controller<ReturnBorrowRequest>
    {
        private readonly ILicensingOrchestrator m_Orchestrator;
        private readonly IPipeContext m_PipeContext;
        private readonly ILogger<ReturnBorrowController> m_Logger;

        public ReturnBorrowController(ILogger<ReturnBorrowController> logger, IPipeContext pipeContext,
            ILicensingOrchestrator orchestrator)
        {
            m_Orchestrator = orchestrator;
            m_PipeContext = pipeContext;
            m_Logger = logger;
        }

        public override Response HandleRequest(ReturnBorrowRequest request)
        {
            // Whitespace-only tokens are rejected like null ones, with 400 and no call to the
            // orchestrator.
            if (string.IsNullOrWhiteSpace(request.LeaseToken))
            {
                var invalidRequestMessage =
                    $"Request parameter '{nameof(request.LeaseToken)}' cannot be null or white space.";
                m_Logger.LogWarning(invalidRequestMessage);
                return new ReturnBorrowResponse
                {
                    ResponseCode = 400,
                    ResponseStatus = invalidRequestMessage
                };
            }
            if (!m_Orchestrator.TryReturnBorrowLicense(request.LeaseToken, out var returnErrorMessage))
            {
                m_Logger.LogInformation(
                    "Did not return borrow license with token '{LeaseToken}' for session '{SessionId}'. Details: {ReturnErrorMessage}",
                    request.LeaseToken,
                    m_PipeContext.SessionId,
                    returnErrorMessage);
                // The status code depends on exact string matches against the orchestrator's error
                // text. For example, "Lease token not found." gives 404, while any other wording,
                // including a changed message, gives 502.
                return new ReturnBorrowResponse
                {
                    ResponseCode =
                        returnErrorMessage == "Lease token not found."
                            ? 404
                            : returnErrorMessage == "Lease token is not for a borrow type."
                                ? 409
                                : 502,
                    ResponseStatus = returnErrorMessage
                };
            }

            // In the fallback path the resolver is not updated here; the result of EnsureLicense
            // alone decides the reply.
            if (request.IsFloatingFallbackRequired)
            {
                // EnsureLicense is asynchronous and is blocked on because HandleRequest is
                // synchronous.
                var ensureLicenseResult = m_Orchestrator.EnsureLicense(ConvertToProductType(request.ProductType))
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
                if (!ensureLicenseResult.Success)
                {
                    m_Logger.LogError(
                        "Floating fallback failed after returning a borrow license. Details: {ensureLicenseResult.Error}",
                        ensureLicenseResult.Error);
                    // The borrow lease has already been returned at this point, so this 500 means
                    // the client now holds neither lease.
                    return new ReturnBorrowResponse
                    {
                        ResponseCode = 500,
                        ResponseStatus = $"Unable to fall back to a floating license. Error: {ensureLicenseResult.Error}"
                    };
                }

                // 201 signals that a new floating lease was acquired, as opposed to the plain 200
                // return below.
                return new ReturnBorrowResponse
                {
                    ResponseCode = 201,
                    ResponseStatus = "Borrow lease returned and floating lease acquired"
                };

            }

            // Without fallback, the resolver is refreshed so that it stops offering the returned
            // borrow license.
            if (!m_Orchestrator.TryUpdateResolver(out var resolverErrorMessage))
            {
                m_Logger.LogError("Could not update licensing resolver. Details: {ResolverErrorMessage}",
                    resolverErrorMessage);
                // The status text says the lease was returned, because only the resolver refresh
                // failed.
                return new ReturnBorrowResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = $"Borrow lease returned. Unable to update license. Error: {resolverErrorMessage}"
                };
            }

            return new ReturnBorrowResponse
            {
                ResponseCode = 200,
                ResponseStatus = "Borrow lease returned"
            };
        }
    }
}
