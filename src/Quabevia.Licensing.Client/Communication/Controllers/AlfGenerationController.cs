/*
 * Forwards an ALF generation request, made of a target file path and a version, to the manual
 * activation service and maps the outcome to a reply. A failure gives 400 with the service error,
 * and a success gives 201 with the generated file path.
 */
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers;

class AlfGenerationController : Controller<AlfGenerationRequest>
{
    IManualLicenseActivationService m_ManualLicenseActivationService;

    public AlfGenerationController(IManualLicenseActivationService manualLicenseActivationService)
    {
        m_ManualLicenseActivationService = manualLicenseActivationService;
    }

    public override Response HandleRequest(AlfGenerationRequest request)
    {
        var result = m_ManualLicenseActivationService.ProcessAlfGenerationRequest(request.FilePath, request.QuabeviaVersion);

        // The failure reply carries no FilePath.
        if (!result.Success)
        {
            return new AlfGenerationResponse
            {
                ResponseCode = 400,
                ResponseStatus = result.Error
            };
        }

        return new AlfGenerationResponse
        {
            ResponseCode = 201,
            ResponseStatus = "Success",
            FilePath = result.Value
        };
    }
}
