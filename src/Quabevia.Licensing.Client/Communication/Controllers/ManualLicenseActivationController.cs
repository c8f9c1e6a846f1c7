/*
 * Turns a manual license activation request into a call to the activation service and maps the
 * service's result onto an IPC response. On success the generated file path is returned with 201;
 * otherwise the path is empty and the service error is returned with 400. The outcome is logged
 * either way.
 */
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
namespace Quabevia.Licensing.Client.Communication.Controllers;

internal class ManualLicenseActivationController : Controller<ManualLicenseActivationRequest>
{
    private readonly ILogger<ManualLicenseActivationController> m_Logger;
    /// <summary>
    /// Status text sent back with every successful activation.
    /// </summary>
    private const string k_StrFileGeneratedSuccessfully = "License activation file is generated successfully.";
    private readonly IManualLicenseActivationService m_ManualLicenseActivationService;

    public ManualLicenseActivationController(ILogger<ManualLicenseActivationController> logger,
        IManualLicenseActivationService licenseActivationService)
    {
        m_ManualLicenseActivationService = licenseActivationService;
        m_Logger = logger;
    }

    public override Response HandleRequest(ManualLicenseActivationRequest request)
    {
        // A missing service is raised as an ApiException carrying 500, instead of being returned
        // as a response, so it surfaces to whatever dispatches the controller.
        if (m_ManualLicenseActivationService == null)
        {
            throw new ApiException((int)HttpStatusCode.InternalServerError,
                                   $"{nameof(m_ManualLicenseActivationService)} cannot be null.");
        }
        var licenseActivationResult = m_ManualLicenseActivationService.ProcessEntitlementActivationRequest(request);
        // All three fields depend on the single Success flag. For example, a failed result with
        // error "bad request file" gives FilePath "", ResponseCode 400 and ResponseStatus "bad
        // request file".
        var requestResponse = new ManualLicenseActivationResponse
        {
            FilePath = licenseActivationResult.Success ? licenseActivationResult.Value : string.Empty,
            ResponseCode = licenseActivationResult.Success ? (int)HttpStatusCode.Created : (int)HttpStatusCode.BadRequest,
            ResponseStatus = licenseActivationResult.Success ? k_StrFileGeneratedSuccessfully : licenseActivationResult.Error
        };

        // The log records the final response fields, so success and failure are both traced in the
        // same format.
        m_Logger.LogInformation(
            "Finished handling manual license activation request: filePath=\"{response.FilePath}\", responseCode:{response.ResponseCode}, responseStatus=\"{response.ResponseStatus}\"",
            requestResponse.FilePath,
            requestResponse.ResponseCode,
            requestResponse.ResponseStatus);

        return requestResponse;
    }
}
