/*
 * Imports an entitlement licence file in ordered steps, and each failing step ends the import with
 * its own response. A file that cannot be read or verified, or that fits no context here, gives
 * 400 before any file is touched. Failures in the copy, the resolver update or the lookup give
 * 500. Only the last step reports success, adding the request's authorization check against the
 * resolver's path.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers;

public partial class LicenseImportController
{
    /// <summary>
    /// The entitlement (.xml) half of the import, in the same steps as the ULF half: read and
    /// verify the signature, check the machine context, copy the file over the user's entitlement
    /// license, update the resolver and look for the imported groups there.
    /// </summary>
    private Response ImportEntitlementBasedLicense(LicenseImportRequest request, string licensePath)
    {
        QuabeviaLicense license;
        try
        {
            // Any exception while reading or verifying becomes a 400 that carries the exception's
            // message.
            license = QuabeviaLicense.GetEntitlementLicense(licensePath, m_CertificateStore.QuabeviaPublicCertificate);
        }
        catch (Exception e)
        {
            var readErrorMessage = $"Cannot load entitlement license: {e.Message}";
            m_Logger.LogError(readErrorMessage);
            return new LicenseImportResponse()
            {
                ResponseCode = 400,
                ResponseStatus = readErrorMessage
            };
        }

        // validate context
        if (!license.EntitlementGroups.Any(group => m_ContextValidator.IsValidInContext(group)))
        {
            // One group that matches this machine is enough to accept the whole file; a licence
            // with no groups fails here.
            var contextErrorMessage = "Entitlement license context doesn't match this machine";
            m_Logger.LogError(contextErrorMessage);
            return new LicenseImportResponse()
            {
                ResponseCode = 400,
                ResponseStatus = contextErrorMessage
            };
        }

        try
        {
            m_FileSystem.EnsureDirectoryPathToFile(LicensingClientPaths.QuabeviaEntitlementLicenseFilePath);
            // Replaces any entitlement licence already at this path.
            m_FileSystem.CopyFile(licensePath, LicensingClientPaths.QuabeviaEntitlementLicenseFilePath, overwrite: true);
        }
        catch (Exception e)
        {
            var errorMessage = "An error occurred during the import of entitlement license file. Error: " + e.Message;
            m_Logger.LogError(errorMessage);
            return new LicenseImportResponse()
            {
                ResponseCode = 500,
                ResponseStatus = errorMessage
            };
        }

        //update resolver
        var updateResult = m_EntitlementResolverProvider.UpdateResolver(null, null);
        // The null arguments make the provider rescan the default licence paths, not only the
        // imported file. A failed update leaves the copied file in place.
        if (!updateResult.Success)
        {
            return new LicenseImportResponse()
            {
                ResponseCode = 500,
                ResponseStatus = "Could not update resolver after an entitlement license import. Details: " + updateResult.Error
            };
        }

        var loadedGroups = m_EntitlementResolverProvider.GetAllEntitlementGroupsDetails();
        // The details also hold refused groups, so this check passes once any imported identifier
        // appears there, even when that group ended up invalid or filtered out.
        if (!license.EntitlementGroups.Any(imported => loadedGroups.Any(e => e.IdentifierEquals(imported.Identifier))))
        {
            return new LicenseImportResponse()
            {
                ResponseCode = 500,
                ResponseStatus = "Imported entitlement license file but license was not found in resolver!"
            };
        }

        // The resolver's path list is copied with ToList, or passed as null when GetPath returns
        // null.
        return new LicenseImportResponse()
        {
            ResponseCode = 200,
            ResponseStatus = "Successfully imported entitlement license file",
            AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList())
        };
    }
}
