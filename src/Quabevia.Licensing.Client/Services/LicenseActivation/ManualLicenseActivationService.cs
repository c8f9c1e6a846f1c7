/*
 * Handles two manual activation flows that each end in an XML file on disk. The ALF flow asks the
 * Genesis licensing service for an ALF, loads it into an XmlDocument, checks the target path,
 * prepares its folder through the request writer and saves the document there. The entitlement
 * flow builds its request document with the XML request generator and saves it either to a
 * caller-given folder or to a default path. Both flows return a Result holding the written path or
 * the first error, and both use SaveFile for the final write.
 */
using System.IO;
using System.Xml;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Services.LicenseActivation
{
    internal class ManualLicenseActivationService : IManualLicenseActivationService
    {
        private readonly ILogger<ManualLicenseActivationService> m_Logger;
        private readonly IXmlLicenseActivationRequestGenerator m_LicenseActivationRequestGenerator;
        private readonly ILicenseActivationRequestWriter m_LicenseActivationRequestWriter;
        private readonly IGenesisLicensingService m_GenesisLicensingService;

        public ManualLicenseActivationService(
            ILogger<ManualLicenseActivationService> logger,
            IXmlLicenseActivationRequestGenerator licenseActivationRequestGenerator,
            ILicenseActivationRequestWriter licenseActivationRequestWriter,
            IGenesisLicensingService genesisLicensingService)
        {
            m_Logger = logger;
            m_LicenseActivationRequestGenerator = licenseActivationRequestGenerator;
            m_LicenseActivationRequestWriter = licenseActivationRequestWriter;
            m_GenesisLicensingService = genesisLicensingService;
        }

        /// <summary>
        /// Writes the Quabevia ALF to the given .alf path, or to the default ALF path when none is
        /// given, and returns the path written.
        /// </summary>
        public Result<string> ProcessAlfGenerationRequest(string filePath = "", string quabeviaVersion = "")
        {
            m_Logger.LogInformation("Processing ALF generation request for ULF: filePath={FilePath}, quabeviaVersion={QuabeviaVersion}", filePath, quabeviaVersion);
            // Null, empty and whitespace-only paths all fall back to the default path, which then
            // goes through the same extension check as a caller-given path.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                filePath = LicensingClientPaths.QuabeviaAlfPath;
                m_Logger.LogInformation("empty value for filePath so default will be used: {FilePath}", filePath);
            }

            var quabeviaAlfResult = m_GenesisLicensingService.GenerateAlf(quabeviaVersion);
            if (!quabeviaAlfResult.Success)
            {
                m_Logger.LogError("Failed Quabevia alf generation: {Error}", quabeviaAlfResult.Error);
                return Result.Fail<string>(quabeviaAlfResult.Error);
            }

            var doc = new XmlDocument();
            doc.Load(quabeviaAlfResult.Value);
            
            // The check is exact and case-sensitive, so "out.ALF" or a path with no extension
            // fails here. This happens after the ALF has already been generated and loaded.
            if (Path.GetExtension(filePath) != ".alf")
            {
                var result = Result.Fail<string>("Invalid file path, it must have file extension .alf");
                m_Logger.LogError("Error in processing quabevia alf: {Error}", result.Error);
                return result;
            }

            // The path is split for the writer: for "C:\req\q.alf" the folder is "C:\req" and the
            // name is "q.alf". A bare "q.alf" gives an empty folder, which PrepareDestinationPath
            // rejects with "no path provided".
            var quabeviaAlfFileResult = m_LicenseActivationRequestWriter.PrepareDestinationPath(Path.GetDirectoryName(filePath)!, Path.GetFileName(filePath))
                .OnSuccess(x => SaveFile(doc, x));
            
            if (!quabeviaAlfFileResult.Success)
            {
                m_Logger.LogError("Error in processing quabevia alf: {Error}", quabeviaAlfFileResult.Error);
            }
            else
            {
                m_Logger.LogInformation("Successfully generated request for ULF in {RequestDirPath}", quabeviaAlfFileResult.Value);
            }
            return quabeviaAlfFileResult;
        }

        public Result<string> ProcessEntitlementActivationRequest(ManualLicenseActivationRequest? request)
        {
            if (request == null)
            {
                m_Logger.LogError("request cannot be null");
                return Result.Fail<string>("request cannot be null.");
            }

            m_Logger.LogInformation("Processing manual license activation: filePath=\"{request.FilePath}\", productName=\"{request.ProductName}\", productVersion=\"{request.ProductVersion}\"", request.FilePath, request.ProductName, request.ProductVersion);
            // ProductName and ProductVersion are passed on with the null-forgiving operator, so
            // any null check on them is left to the generator.
            var generatorResult = m_LicenseActivationRequestGenerator.GenerateRequest(request.ProductName!, request.ProductVersion!);
            if (!generatorResult.Success)
            {
                return Result.Fail<string>(generatorResult.Error);
            }

            // Here FilePath names a folder, not a file: a non-empty value gets
            // licenseActivationFile.alf inside it.
            return GetOrCreatePath(request.FilePath, "licenseActivationFile.alf", LicensingClientPaths.EntitlementAlfPath)
                .OnSuccess(path => SaveFile(generatorResult.Value, path));
        }

        private Result<string> GetOrCreatePath(string? requestFolderPath, string activationFileName, string defaultPath)
        {
            // A null or empty folder returns the default path as it is, without the writer's
            // folder check or creation. A whitespace-only folder is not caught here and goes on to
            // the writer.
            if (string.IsNullOrEmpty(requestFolderPath))
            {
                return Result.Ok(defaultPath);
            }

            return m_LicenseActivationRequestWriter.PrepareDestinationPath(requestFolderPath, activationFileName);
        }

        private Result<string> SaveFile(XmlDocument doc, string path)
        {
            // WriteRequest returns a Result without a value, so its error is rewrapped as
            // Result<string>. On success the path is returned, so callers can report where the
            // file went.
            var fileSaveResult = m_LicenseActivationRequestWriter.WriteRequest(doc, path);
            if (!fileSaveResult.Success)
            {
                return Result.Fail<string>(fileSaveResult.Error);
            }

            return Result.Ok(path);
        }
    }
}
