/*
 * Declares the file and directory calls the client makes, so callers depend on this contract and
 * can be given another implementation in place of direct System.IO use.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;

namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// The file system operations the client reaches through dependency injection; implemented by
    /// <see cref="FileSystem.FileSystem"/>.
    /// </summary>
    public interface IFileSystem
    {
        bool DirectoryExists(string path);
        void EnsureQuabeviaCommonDirectoryFolderExistAndWritable();
        DirectoryInfo DirectoryCreateDirectory(string path, bool elevatedPermission = false);
        IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption);
        FileInfo FileGetInfo(string path);
        bool FileExists(string path);
        Stream FileOpenRead(string path);
        void WriteAllText(string path, string text);
        void DeleteFile(string path);
        void EnsureDirectoryPathToFile(string fullPath);
        void EnsureFile(string filePath, string fileContent);
        void CopyFile(string sourceFileName, string destFileName, bool overwrite = false);
        /// <summary>
        /// By default the provider leaves out system, hidden and sensitive entries; pass
        /// ExclusionFilters.None to include them all.
        /// </summary>
        IFileProvider GetFileProvider(string root, ExclusionFilters filters = ExclusionFilters.System | ExclusionFilters.Hidden | ExclusionFilters.Sensitive);
    }
}
