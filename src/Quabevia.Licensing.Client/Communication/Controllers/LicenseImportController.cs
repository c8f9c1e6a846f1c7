/*
 * Handles an IPC request to import a license file from disk and picks the import route from the
 * file extension. A ULF file is read and checked against the certificate store, then validated
 * against the current context and runtime. It is copied over the shared ULF license location, and
 * the resolver provider is asked to reload. The import succeeds only if the license's serial then
 * appears among the resolver's entitlement groups. Bad input and invalid licenses return 400; copy
 * and resolver failures return 500; success returns 200 with an authorization check built from the
 * resolver path.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Helpers;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.Ulf;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;
namespace Quabevia.Licensing.Client.Communication.Controllers;

public partial class LicenseImportController : Controller<LicenseImportRequest>
{
    private readonly ILogger<LicenseImportController> m_Logger;
    private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;
    private readonly IFileSystem m_FileSystem;
    private readonly ILicensePublicKeyCertificateStore m_CertificateStore;
    private readonly IContextProvider m_ContextProvider;
    private readonly IContextValidator m_ContextValidator;
    private readonly IRuntimeInfo m_RuntimeInfo;
    public LicenseImportController(ILogger<LicenseImportController> logger,
        ILicensePublicKeyCertificateStore certificateStore,
        IContextProvider contextProvider,
        IContextValidator contextValidator,
        IRuntimeInfo runtimeInfo,
        IEntitlementResolverProvider entitlementResolverProvider,
        IFileSystem fileSystem)
    {
        m_CertificateStore = certificateStore;
        m_ContextProvider = contextProvider;
        m_ContextValidator = contextValidator;
        m_RuntimeInfo = runtimeInfo;
        m_EntitlementResolverProvider = entitlementResolverProvider;
        m_FileSystem = fileSystem;
        m_Logger = logger;
    }

    public override Response HandleRequest(LicenseImportRequest request)
    {
        // The null-conditional turns a null request into this 400 reply instead of an exception.
        // Short-circuiting means FileExists is only called once the path is known to be non-empty.
        if (string.IsNullOrEmpty(request?.LicensePath) || !m_FileSystem.FileExists(request.LicensePath))
        {
            var invalidRequestMessage = "Request parameter 'LicensePath' cannot be null or empty and should exist on disk.";
            m_Logger.LogWarning(invalidRequestMessage);
            return new LicenseImportResponse()
            {
                ResponseCode = 400,
                ResponseStatus = invalidRequestMessage
            };
        }
        m_Logger.LogInformation("Trying to import license file: {request.LicensePath}...", request.LicensePath);
        // Path.GetExtension keeps the leading dot, and the switch below compares case-sensitively.
        // So "license.ulf" matches, but "LICENSE.ULF" yields ".ULF" and falls to the default 400
        // reply.
        var extension = Path.GetExtension(request.LicensePath);
        switch (extension)
        {
            case ".ulf":
                return ImportUlfLicense(request, request.LicensePath);
            case ".xml":
                return ImportEntitlementBasedLicense(request, request.LicensePath);
            // Any other extension, or a path with no extension (empty string), is rejected with
            // 400.
            default:
                var unsupportedLicenseMessage = "Cannot import unsupported license file type (" + extension + "): " + request.LicensePath;
                return new LicenseImportResponse()
                {
                    ResponseCode = 400,
                    ResponseStatus = unsupportedLicenseMessage
                };
        }
    }

    private Response ImportUlfLicense(LicenseImportRequest request, string licensePath)
    {
        // The read is asynchronous but HandleRequest returns synchronously, so the task is blocked
        // on here. A read or signature failure comes back as an unsuccessful Result rather than an
        // exception.
        Result<UlfLicense> ulfLicenseResult =  UlfLicensingUtilities.ReadUlfLicense(licensePath, m_CertificateStore).ConfigureAwait(false).GetAwaiter().GetResult();
        if (!ulfLicenseResult.Success)
        {
            m_Logger.LogError(ulfLicenseResult.Error);
            return new LicenseImportResponse()
            {
                ResponseCode = 400,
                ResponseStatus = ulfLicenseResult.Error
            };
        }
        var ulfLicense = ulfLicenseResult.Value;
        // validate context
        var licenseValidationResult = UlfLicensingUtilities.ValidateLicenseData(ulfLicense,m_ContextProvider, m_ContextValidator, m_RuntimeInfo);
        // Both read and validation failures return before anything is written, so the installed
        // ULF license stays untouched when the new file is rejected.
        if (!licenseValidationResult.Success)
        {
            m_Logger.LogError(licenseValidationResult.Error);
            return new LicenseImportResponse()
            {
                ResponseCode = 400,
                ResponseStatus = licenseValidationResult.Error
            };
        }

        // The common directory must exist and be writable before the copy. overwrite: true
        // replaces any ULF license already installed.
        try
        {
            m_FileSystem.EnsureQuabeviaCommonDirectoryFolderExistAndWritable();
            m_FileSystem.CopyFile(licensePath, QuabeviaPaths.UlfLicensePath ,overwrite: true);
        }
        catch (Exception e)
        {
            // This is reported as 500 rather than 400 because the license itself passed
            // validation; only the local write failed.
            var errorMessage = "An error occurred during the import of ULF file. Error: " + e.Message;
            m_Logger.LogError(errorMessage);
            // Import file from request failed
            return new LicenseImportResponse()
            {
                ResponseCode = 500,
                ResponseStatus = errorMessage
            };
        }
        //update resolver
        var updateResult = m_EntitlementResolverProvider.UpdateResolver(null, null);
        // At this point the new file is already in place on disk. A failed reload reports 500 but
        // does not restore the previous license.
        if (!updateResult.Success)
        {
            return new LicenseImportResponse()
            {
                ResponseCode = 500,
                ResponseStatus = "Could not update resolver after a ULF license import. Details: " + updateResult.Error
            };
        }
        // The import counts as successful only if the resolver now lists an entitlement group
        // whose identifier equals the imported license's raw serial.
        var licenses = m_EntitlementResolverProvider.GetAllEntitlementGroupsDetails();
        var actualSerial = ulfLicense.SerialRaw;
        if (!licenses.Any((e) => e.IdentifierEquals(actualSerial)))
        {
            return new LicenseImportResponse()
            {
                ResponseCode = 500,
                ResponseStatus = "Imported ULF file but license was not found in resolver!"
            };
        }

        // The authorization check is built from the resolver's path list, which becomes null if
        // the provider, resolver or path is null.
        return new LicenseImportResponse()
        {
            ResponseCode = 200,
            ResponseStatus = "Successfully imported ULF license file",
            AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList())
        };
    }
}
