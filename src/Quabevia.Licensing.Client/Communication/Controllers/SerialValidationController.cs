/*
 * Checks a serial number through the licensing service and reports whether it is valid. A blank or
 * whitespace serial is rejected with 400 before the service is called. Otherwise the service
 * result's own code becomes the response code, and its success flag becomes IsValid.
 */
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
namespace Quabevia.Licensing.Client.Communication.Controllers;

internal class SerialValidationController : Controller<SerialNumberValidationRequest>
{
    private readonly IGenesisLicensingService m_GenesisLicensingService;

    public SerialValidationController(IGenesisLicensingService genesisLicensingService)
    {
        m_GenesisLicensingService = genesisLicensingService;
    }

    public override Response HandleRequest(SerialNumberValidationRequest request)
    {
        // Whitespace-only serials are rejected here, even though the message says null or empty.
        if (string.IsNullOrWhiteSpace(request.Serial))
        {
            var invalidRequestMessage = $"Request parameter '{nameof(request.Serial)}' cannot be null or empty.";
            return new SerialNumberValidationResponse
            {
                ResponseCode = 400,
                ResponseStatus = invalidRequestMessage,
                IsValid = false
            };
        }

        // A fixed version string is passed with the serial, and the asynchronous check is blocked
        // on synchronously.
        var serialLicenseValidationResult = m_GenesisLicensingService.ValidateSerialNumber(request.Serial, "2017.2.0")
            .ConfigureAwait(false).GetAwaiter().GetResult();
        var responseStatus = serialLicenseValidationResult.Success ? "Serial is valid." : serialLicenseValidationResult.Error;

        // The response code comes straight from the service result, so its value on failure
        // depends entirely on what the service reports.
        return new SerialNumberValidationResponse
        {
            ResponseCode = serialLicenseValidationResult.Code ,
            ResponseStatus = responseStatus,
            IsValid = serialLicenseValidationResult.Success
        };
    }
}
