/*
 * Ends the license session of the calling pipe session through the orchestrator, then always
 * refreshes the resolver before replying. A successful return gives 200. A refused return or an
 * exception gives 502 with an explanatory message. A failed resolver refresh overrides either code
 * with 500 and appends its error to the message.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Net;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Ipc.Messages;
namespace Quabevia.Licensing.Client.Communication.Controllers;

internal class ReturnLicenseController : Controller<ReturnLicenseRequest>
{
    private readonly ILicensingOrchestrator m_Orchestrator;
    private readonly IPipeContext m_PipeContext;
    private readonly ILogger<ReturnLicenseController> m_Logger;

    public ReturnLicenseController(ILogger<ReturnLicenseController> logger, IPipeContext pipeContext, ILicensingOrchestrator orchestrator)
    {
        m_Orchestrator = orchestrator;
        m_PipeContext = pipeContext;
        m_Logger = logger;
    }

    public override Response HandleRequest(ReturnLicenseRequest request)
    {
        try
        {
            // A false result is not an exception; it is reported as 502 with a message that names
            // the session id.
            if (!m_Orchestrator.TryReturnLicense(m_PipeContext.SessionId))
            {
                var notReturnedMessage = "Did not return license for sessionId: " + m_PipeContext.SessionId + ". Other Editor(s) may be using the current license.";
                m_Logger.LogInformation(notReturnedMessage);
                return UpdateLicensesAndCreateResponse(request, false, notReturnedMessage);
            }

            return UpdateLicensesAndCreateResponse(request, true);
        }
        catch (Exception e)
        {
            // Exceptions are caught so that the resolver refresh below still runs and the caller
            // still gets a response.
            var errorMessage = "Exception caught while trying to destroy license session: " + m_PipeContext.LicenseSessionId + ". Details: " + e.Message;
            m_Logger.LogError(e, errorMessage);
            return UpdateLicensesAndCreateResponse(request, false, errorMessage);
        }
    }

    /// <summary>
    /// Every path through HandleRequest ends here, so the resolver is refreshed whether or not the
    /// session was destroyed.
    /// </summary>
    private ReturnLicenseResponse UpdateLicensesAndCreateResponse(ReturnLicenseRequest request, bool sessionDestroyed = false, string errorMessage = null)
    {
        // On success errorMessage is ignored; on failure it becomes the whole status text.
        var responseCode = sessionDestroyed ? HttpStatusCode.OK : HttpStatusCode.BadGateway;
        var responseMessage = sessionDestroyed ? "License session destroyed." : errorMessage;

        if (!m_Orchestrator.TryUpdateResolver(out var resolverErrorMessage))
        {
            m_Logger.LogError("Could not update licensing resolver. Details: {ResolverErrorMessage}", resolverErrorMessage);
            responseCode = HttpStatusCode.InternalServerError;
            // The resolver error is appended rather than replacing the text. For example, a
            // destroyed session whose refresh fails gives 500 with "License session destroyed.
            // Unable to update license. Error: " followed by the resolver message.
            responseMessage += " Unable to update license. Error: " + resolverErrorMessage;
        }

        return new ReturnLicenseResponse()
        {
            ResponseCode = (int) responseCode,
            ResponseStatus = responseMessage,
        };
    }
}
