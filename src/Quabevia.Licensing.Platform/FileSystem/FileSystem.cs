/*
 * Implements IFileSystem, mostly as thin wrappers over System.IO. It adds platform-aware handling
 * of a shared common directory. If the directory is missing, it is created: on macOS through a
 * privileged helper of the permission service, and elsewhere with a normal create followed by an
 * ownership drop. Write access counts as granted on Windows and is checked with a POSIX access
 * call elsewhere. On macOS the code can grant access by running chmod with privileges and then
 * polling for up to 2 seconds. The file also holds copy and mirror helpers that pick a unique
 * destination name whenever they do not overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Quabevia.Licensing.Platform.FileSystem
{
    public class FileSystem : IFileSystem
    {
        readonly IRuntimeInfo m_RuntimeInfo;
        readonly ILogger<FileSystem> m_Logger;
        readonly IPlatformPermissionService m_PlatformPermissionService;

        public FileSystem(IRuntimeInfo runtimeInfo, ILogger<FileSystem> logger, IPlatformPermissionService platformPermissionService)
        {
            m_RuntimeInfo = runtimeInfo;
            m_Logger = logger;
            m_PlatformPermissionService = platformPermissionService;
        }

        /// <summary>
        /// Builds default collaborators and a no-op logger, for use inside the assembly when
        /// nothing is injected.
        /// </summary>
        internal FileSystem()
        {
            m_PlatformPermissionService = new PlatformPermissionService();
            m_Logger = NullLogger<FileSystem>.Instance;
            m_RuntimeInfo = new RuntimeInfo();
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void EnsureQuabeviaCommonDirectoryFolderExistAndWritable()
        {
            // A missing directory is created. An existing one is checked only for write access.
            if (!DirectoryExists(QuabeviaPaths.QuabeviaCommonDirectory))
            {
                if (m_RuntimeInfo.IsOSX)
                {
                    m_Logger.LogInformation("folder doesn't exist: {QuabeviaPaths.QuabeviaCommonDirectory}, will try to create it", QuabeviaPaths.QuabeviaCommonDirectory);
                    var dirInfo = DirectoryCreateDirectory(QuabeviaPaths.QuabeviaCommonDirectory, true);
                    // On macOS, failure surfaces either as an exception from
                    // DirectoryCreateDirectory or as this check, which throws if the directory is
                    // still absent.
                    if (!dirInfo.Exists)
                    {
                        throw new Exception("couldn't create directory: " + QuabeviaPaths.QuabeviaCommonDirectory);
                    }

                    return;
                }

                // On non-macOS platforms the directory is created directly, and the permission
                // service then drops its ownership.
                Directory.CreateDirectory(QuabeviaPaths.QuabeviaCommonDirectory);
                m_PlatformPermissionService.DropDirectoryOwnership(QuabeviaPaths.QuabeviaCommonDirectory);
            }
            else
            {
                // Only macOS tries to repair missing write access. On other platforms the error is
                // logged and the method returns normally.
                if (!HasWriteAccess(QuabeviaPaths.QuabeviaCommonDirectory))
                {
                    m_Logger.LogError("No write access to directory: {QuabeviaPaths.QuabeviaCommonDirectory}. Attempting to change permission.", QuabeviaPaths.QuabeviaCommonDirectory);
                    if (m_RuntimeInfo.IsOSX)
                    {
                        if (!TrySetWritePermission(QuabeviaPaths.QuabeviaCommonDirectory, out var errorMsg))
                        {
                            throw new Exception("couldn't set write permission on: " + QuabeviaPaths.QuabeviaCommonDirectory + ", errorCode: " + errorMsg);
                        }
                    }
                }
            }
        }

        public bool HasWriteAccess(string path)
        {
            // Windows always counts as writable. Elsewhere a zero result from the POSIX access
            // check means write access is granted.
            return m_RuntimeInfo.IsWindows || m_PlatformPermissionService.CheckPosixFileAccess(path, CheckAccessMode.W_OK) == 0;
        }

        public bool TrySetWritePermission(string path, out string errorMsg)
        {
            errorMsg = null;
            // Any non-macOS platform returns false with an explanatory message, without touching
            // permissions.
            if (!m_RuntimeInfo.IsOSX)
            {
                errorMsg = "not implemented for this OS";
                return false;
            }

            // Runs chmod 777 on the path with elevated privileges. A nonzero return code is passed
            // back as errorMsg, in the form of the number itself.
            int retCode = m_PlatformPermissionService.OsxExecuteWithPrivilege("/bin/chmod", new string[] { "777", path });
            if (retCode != 0)
            {
                errorMsg = retCode.ToString();
                return false;
            }

            // Polls for up to 2000 ms, because the permission change may not be visible right
            // after the command returns.
            var hasWritePermission = SpinWait.SpinUntil(() => HasWriteAccess(path), 2000);
            if (!hasWritePermission)
            {
                errorMsg = $"Permission on the directory: \"{path}\" cannot be set properly";
            }

            return hasWritePermission;
        }

        public virtual DirectoryInfo DirectoryCreateDirectory(string path, bool elevatedPermission = false)
        {
            //Create a directory with elevated permission if the bool was set to true
            if (elevatedPermission)
            {
                if (!m_RuntimeInfo.IsOSX)
                    throw new InvalidOperationException("CreateLicenseDirectory should be called only on OSX platform");

                // A nonzero code throws IOException. On zero, the method waits up to 2 seconds for
                // write access and throws TimeoutException if it never appears.
                int retCode = m_PlatformPermissionService.OsxCreateLicenseDirectoryWithAccess(path);
                if (retCode == 0)
                {
                    if (!SpinWait.SpinUntil(() => m_PlatformPermissionService.CheckPosixFileAccess(QuabeviaPaths.QuabeviaCommonDirectory, CheckAccessMode.W_OK) == 0, 2000))
                    {
                        throw new TimeoutException($"Permission on the directory: \"{path}\" cannot be set properly");
                    }
                    return new DirectoryInfo(path);
                }

                throw new IOException($"Permission on the directory: \"{path}\" cannot be set properly, errorCode {retCode}");
            }

            // The non-elevated path uses an ordinary create, which succeeds quietly if the
            // directory already exists.
            return Directory.CreateDirectory(path);
        }

        public IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }

        public FileInfo FileGetInfo(string path)
        {
            return new FileInfo(path);
        }

        public FileAttributes FileGetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public Stream FileOpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Task WriteAllTextAsync(string path, string text)
        {
            return File.WriteAllTextAsync(path, text);
        }

        public void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public void DeleteDirectory(string path, bool recursive = true)
        {
            Directory.Delete(path, recursive);
        }

        public void EnsureDirectoryPathToFile(string fullPath)
        {
            // Creates every missing parent folder of the file path. Existing folders are left as
            // they are.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
        }

        public void EnsureFile(string filePath, string fileContent)
        {
            // Writes only when the file is absent. An existing file is never compared with or
            // replaced by fileContent.
            if (!FileExists(filePath))
            {
                EnsureDirectoryPathToFile(filePath);
                WriteAllText(filePath, fileContent);
            }
        }

        public void CreateDirectory(string fullPath)
        {
            Directory.CreateDirectory(fullPath);
        }

        /// <summary>
        /// Copy all files and directory from source folder to target path
        /// </summary>
        public void DirectoryReplace(string sourceDirPath, string destDirPath, bool copySubDirs, bool overrideFile)
        {
            // Entries are matched by stripping each root's length from the front of their paths.
            // Both roots must therefore be given in the same form, with or without a trailing
            // separator, for the relative paths to line up.
            var allSubFileAndDirFromSource = Directory.GetFileSystemEntries(sourceDirPath, "*", SearchOption.AllDirectories).ToList();

            // Collects the destination entries that have no counterpart in the source. For
            // example, if the source holds a.txt and the destination holds a.txt and b.txt, only
            // b.txt is collected. The source projection is recomputed for each destination entry.
            var allSubFileAndDirFromDest = Directory.GetFileSystemEntries(destDirPath, "*", SearchOption.AllDirectories).ToList().Where(
                x => { return !allSubFileAndDirFromSource.Select(y => y.Remove(0, sourceDirPath.Length)).Contains(x.Remove(0, destDirPath.Length)); }).ToList();

            // The copy runs after the extras are collected. Copied entries also exist in the
            // source, so they are never among the deletions.
            DirectoryCopy(sourceDirPath, destDirPath, copySubDirs, overrideFile);

            allSubFileAndDirFromDest.ForEach((x) =>
            {
                if (File.Exists(x))
                {
                    File.Delete(x);
                }
                else if (DirectoryExists(x))
                {
                    // Folders are deleted recursively. A later entry inside a folder already
                    // removed passes neither existence check and is skipped.
                    Directory.Delete(x, true);
                }
            });
        }

        public void CopyFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            // Without overwrite, the destination is swapped for the name that
            // CommonUtils.GetUniqueFileName returns before copying.
            if (!overwrite)
            {
                destFileName = CommonUtils.GetUniqueFileName(destFileName);
            }
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overrideFile)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // The subfolders are read before the destination is created. If the destination lies
            // inside the source, the new folder is therefore not copied into itself.
            var dirs = dir.GetDirectories();
            Directory.CreateDirectory(destDirName);

            foreach (var file in dir.GetFiles())
            {
                var tempPath = Path.Combine(destDirName, file.Name);
                // With overrideFile false, an existing target file makes CopyTo throw an
                // IOException.
                file.CopyTo(tempPath, overrideFile);
            }

            // Without copySubDirs, only the top-level files of the source are copied.
            if (copySubDirs)
            {
                foreach (var subDir in dirs)
                {
                    var tempPath = Path.Combine(destDirName, subDir.Name);
                    DirectoryCopy(subDir.FullName, tempPath, copySubDirs, overrideFile);
                }
            }
        }

        public IFileProvider GetFileProvider(string root, ExclusionFilters filters = ExclusionFilters.System | ExclusionFilters.Hidden | ExclusionFilters.Sensitive)
        {
            // PhysicalFileProvider needs an absolute root and is disposable. DirectoryWatcher
            // disposes the provider it gets.
            return new PhysicalFileProvider(root, filters);
        }

        public bool TryCopyFile(string copyFrom, string copyTo, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // Always copies to the name that GetUniqueFileName returns, without overwriting.
                // Any exception is turned into errorMessage, and the method returns false.
                File.Copy(copyFrom, CommonUtils.GetUniqueFileName(copyTo));
            }
            catch (Exception e)
            {
                errorMessage = "An error occurred while copying file from " + copyFrom + " to " + copyTo + "." + Environment.NewLine +
                               "Error message: " + e.Message + Environment.NewLine;
                return false;
            }

            return true;
        }
    }
}
