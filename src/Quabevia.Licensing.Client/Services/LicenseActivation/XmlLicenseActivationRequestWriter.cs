/*
 * Writes activation request XML documents to disk and prepares the folder they go into.
 * PrepareDestinationPath turns a folder and a file name into a full path, creating the folder when
 * it is missing and turning known creation exceptions into failed Results. WriteRequest then saves
 * the document to that path through a writer from the stream writer factory.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Infrastructure.FileSystem;
using Quabevia.Licensing.Platform;

using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Services.LicenseActivation
{
    public class XmlLicenseActivationRequestWriter : ILicenseActivationRequestWriter
    {
        private readonly ILogger<XmlLicenseActivationRequestWriter> m_Logger;
        private readonly IFileSystem m_FileSystem;
        private readonly IPlatformPermissionService m_PlatformPermissionService;
        private readonly IStreamWriterFactory m_StreamWriterFactory;

        public XmlLicenseActivationRequestWriter(ILogger<XmlLicenseActivationRequestWriter> logger, IFileSystem fileSystem, IPlatformPermissionService platformPermissionService, IStreamWriterFactory streamWriterFactory)
        {
            m_Logger = logger;
            m_FileSystem = fileSystem;
            m_PlatformPermissionService = platformPermissionService;
            m_StreamWriterFactory = streamWriterFactory;
        }

        public Result WriteRequest(
            XmlDocument? xmlRequest,
            string path)
        {
            m_Logger.LogInformation("Writing to file: {Path}", path);

            // Both inputs are checked before any writer is created, so a call that fails these
            // checks never opens a file.
            if (xmlRequest == null)
            {
                m_Logger.LogError("xmlRequest cannot be null");
                return Result.Fail("xmlRequest cannot be null.");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                m_Logger.LogError("Path cannot be null or empty");
                return Result.Fail("Path cannot be null or empty.");
            }

            // The writer is disposed when the method returns, after Save. Exceptions from creating
            // the writer or from saving are not caught here and reach the caller.
            using var sw = m_StreamWriterFactory.CreateXmlWriter(path);
            xmlRequest.Save(sw);

            return Result.Ok();
        }

        public Result<string> PrepareDestinationPath(string folderPath, string activationFileName)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return Result.Fail<string>("no path provided");
            }

            var alfActivationPath = Path.Combine(folderPath, activationFileName);

            // An existing file at the combined path is accepted without any folder checks, and its
            // path is returned as it is.
            if (m_FileSystem.FileExists(alfActivationPath))
            {
                return Result.Ok(alfActivationPath);
            }

            if (!m_FileSystem.DirectoryExists(folderPath))
            {
                var resultError = string.Empty;
                // The catch order matters: PathTooLongException and DirectoryNotFoundException
                // derive from IOException, so they must come before the IOException catch to get
                // their own message. Exceptions of other types are not caught and leave the
                // method.
                try
                {
                    m_FileSystem.DirectoryCreateDirectory(folderPath, false);
                }
                catch(NotSupportedException)
                {
                    resultError = "path contains a colon character (:) that is not part of a drive label";
                }
                catch(PathTooLongException)
                {
                    resultError = "The specified path, file name, or both exceed the system-defined maximum length.";
                }
                catch(UnauthorizedAccessException)
                {
                    resultError = "The caller does not have the required permission.";
                }
                catch(DirectoryNotFoundException)
                {
                    resultError = "The specified path is invalid (for example, it is on an unmapped drive).";
                }
                catch(IOException)
                {
                    resultError = $"The directory specified by path:\"{folderPath}\" is a file or unknown network name.";
                }

                if (!string.IsNullOrEmpty(resultError))
                {
                    m_Logger.LogError(resultError);
                    return Result.Fail<string>(resultError);
                }

                m_PlatformPermissionService.DropDirectoryOwnership(folderPath);

                var exitCode = m_PlatformPermissionService.DropDirectoryOwnership(folderPath);
                // A null exit code is not treated as a failure, and a non-zero one only logs a
                // warning. The path is still returned if the folder exists.
                if (exitCode.HasValue && exitCode != 0)
                {
                    m_Logger.LogWarning("Could not drop directory ownership of {FolderPath}, error code: {ExitCode}", folderPath, exitCode);
                }
            }

            // The folder is checked again after creation, so a create call that returned without
            // error but left no folder still yields a failed Result.
            if (m_FileSystem.DirectoryExists(folderPath))
            {
                return Result.Ok(alfActivationPath);
            }

            m_Logger.LogInformation("Could not create directory");
            return Result.Fail<string>("Could not create directory");
        }
    }
}
