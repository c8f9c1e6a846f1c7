/*
 * Parses a set of license file paths into one Result, choosing a parser by file extension. A .ulf
 * file becomes the single ULF license, and an .xml file is added to the license list. Each is
 * verified against a certificate from the public key certificate store. Other extensions are
 * logged and skipped. A file whose parse throws is recorded in the not-mapped map with an error
 * kind, and the loop goes on with the next path, so one bad file does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.Ulf;

namespace Quabevia.Licensing.Client.Services.Helpers
{
    public class LicenseFilesMapper
    {
        /// <summary>
        /// Aggregate returned to the caller: at most one ULF license, any number of XML licenses,
        /// and the paths that failed, keyed to their error kind.
        /// </summary>
        public class Result
        {
            public UlfLicense? UlfLicense { get; set; }
            public List<QuabeviaLicense> Licenses { get; } = new();
            public IDictionary<string, EntitlementGroupError> NotMappedLicenses { get; } = new Dictionary<string, EntitlementGroupError>();
        }
        
        private readonly ILogger<LicenseFilesMapper> m_Logger;
        private readonly ILicensePublicKeyCertificateStore m_PublicKeyCertificateStore;

        public LicenseFilesMapper(ILogger<LicenseFilesMapper> logger, ILicensePublicKeyCertificateStore publicKeyCertificateStore)
        {
            m_Logger = logger;
            m_PublicKeyCertificateStore = publicKeyCertificateStore;
        }
        
        public Result MapLicenseFilesToResult(IEnumerable<string> files, bool ignoreUlfLicenseFiles = false)
        {
            var result = new Result();

            foreach (var licenseFile in files)
            {
                try
                {
                    // The switch compares ordinally and case-sensitively, so a file named
                    // LICENSE.XML falls to the default branch. A path with no extension gives an
                    // empty string and is skipped the same way.
                    var extension = Path.GetExtension(licenseFile);
                    switch (extension)
                    {
                        case ".ulf":
                            if (ignoreUlfLicenseFiles)
                            {
                                continue;
                            }
                            // The first .ulf file wins: later ones are logged together with the
                            // kept path and are not parsed.
                            if (result.UlfLicense is not null)
                            {
                                m_Logger.LogWarning("Ignoring duplicate ULF file: {LicenseFile}. Already loaded file {UlfLicense.Path}", licenseFile, result.UlfLicense.Path);
                                continue;
                            }

                            result.UlfLicense = UlfLicense.Parse(licenseFile, m_PublicKeyCertificateStore.UlfLicensePublicCertificate);
                            m_Logger.LogInformation("Successfully parsed (ULF) license {LicenseFile}", licenseFile);
                            break;
                        case ".xml":
                            result.Licenses.Add(QuabeviaLicense.GetLicense(licenseFile, m_PublicKeyCertificateStore.QuabeviaPublicCertificate));
                            m_Logger.LogInformation("Successfully parsed license {LicenseFile}", licenseFile);
                            break;
                        default:
                            m_Logger.LogWarning("Skipping unsupported license file type ({Extension}): {LicenseFile}", extension!, licenseFile);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // InvalidDataException is reported as InvalidFile, and any other exception as
                    // the general Invalid kind.
                    if (e is InvalidDataException)
                    {
                        result.NotMappedLicenses.Add(licenseFile, EntitlementGroupError.InvalidFile);
                    }
                    else
                    {
                        result.NotMappedLicenses.Add(licenseFile, EntitlementGroupError.Invalid);
                    }
                    m_Logger.LogError(e, "Exception caught while parsing license {LicenseFile}", licenseFile);
                }
            }

            return result;
        }
    }
}
