/*
 * Handles Alf generation requests, where file path and version both default to empty, and
 * entitlement activation request messages; each returns a string Result.
 */
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Services.LicenseActivation
{
    public interface IManualLicenseActivationService
    {
        Result<string> ProcessAlfGenerationRequest(string filePath = "", string quabeviaVersion="");
        Result<string> ProcessEntitlementActivationRequest(ManualLicenseActivationRequest request);
    }
}
