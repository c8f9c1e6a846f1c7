/*
 * Watches the top-level files of one directory that match a filter and raises an event that lists
 * the files added, changed or removed since the last check. Init records a SHA-1 hash for each
 * matching file. It then registers a change-token callback through a file provider. On each
 * callback OnDirChange lists the files again, hashes them again, compares the result with the
 * stored map, updates the map and raises OnDirectoryUpdate only when something differs. Change
 * handling runs under a static lock that every watcher instance shares. The file also holds a
 * string extension that replaces characters that are not valid in file names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;

namespace Quabevia.Licensing.Platform.FileSystem
{
    /// <summary>
    /// Extensions for <see cref="string"/> to obtain normalized file names for given strings.
    /// </summary>
    public static class StringExtentions
    {
        /// <summary>
        /// Gets a file name normalized to remove invalid characters from the given string.
        /// </summary>
        /// <remarks>If the given string contains invalid file name characters, these
        /// will be replaced with underscores.</remarks>
        /// <param name="original">The original string to normalize.</param>
        /// <param name="replacementChar">The character to replace invalid file name
        /// characters with.</param>
        /// <returns>A normalized file name. If the given <c>original</c> value is
        /// <c>null</c>, empty or white space, the returned value will be an empty string.</returns>
        public static string AsNormalizedFileName(this string original, char replacementChar = '_')
        {
            // The set is rebuilt on every call from the current platform's invalid file-name
            // characters, so the result depends on the OS the code runs on.
            var invalidChars = new HashSet<char>(Path.GetInvalidFileNameChars());

            // For example, "a/b" becomes "a_b" on every platform, because '/' is never valid in a
            // file name. Null, empty and whitespace-only input skip the mapping.
            if (!string.IsNullOrWhiteSpace(original))
            {
                return new string(original
                    .Select(c => invalidChars.Contains(c) ? replacementChar : c)
                    .ToArray());
            }

            return string.Empty;
        }
    }

    public sealed class DirectoryWatcher : IDisposable
    {
        /// <summary>
        /// Static, so change handling is serialized across all watcher instances, not just within
        /// one.
        /// </summary>
        static readonly object k_UpdateLock = new object();
        const string k_DefaultFileFilter = "*";
        IFileProvider m_FileProvider;
        IDisposable m_ReloadToken;
        readonly string m_DirectoryPath;
        readonly string m_FileFilter;
        /// <summary>
        /// The keys must be in the same path form in Init and OnDirChange, or an unchanged file
        /// would be reported as removed and added again.
        /// </summary>
        readonly IDictionary<string, byte[]> m_FileHashMap; // path and current hash code
        IFileSystem m_FileSystem;

        public DirectoryWatcher(IFileSystem fileSystem, string directoryPath, string fileFilter = null)
        {
            m_FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentException("value cannot be null or whitespace", nameof(directoryPath));
            // An absolute root makes the enumerated paths absolute, so they match
            // FileInfo.FullName during the diff.
            m_DirectoryPath = Path.GetFullPath(directoryPath);
            if (!m_FileSystem.DirectoryExists(m_DirectoryPath))
                throw new DirectoryNotFoundException();
            // A null filter falls back to "*", which watches every file.
            m_FileFilter = fileFilter ?? k_DefaultFileFilter;
            m_FileHashMap = new ConcurrentDictionary<string, byte[]>();
            // Init runs last because it reads the path, the filter and the map that were assigned
            // above.
            Init();
        }

        public event EventHandler<DirectoryUpdateEventArgs> OnDirectoryUpdate;

        /// <summary>
        /// Evaluated fresh on every access and limited to the top directory, so each use sees the
        /// current listing.
        /// </summary>
        IEnumerable<string> Files => m_FileSystem.DirectoryEnumerateFiles(m_DirectoryPath, m_FileFilter, SearchOption.TopDirectoryOnly);

        void Init()
        {
            // This provider is used only to get change notifications. The listing itself goes
            // through Files.
            m_FileProvider = m_FileSystem.GetFileProvider(m_DirectoryPath, ExclusionFilters.System | ExclusionFilters.Hidden | ExclusionFilters.Sensitive);
            foreach (var filePath in Files)
            {
                // A file that cannot be hashed is left out of the first snapshot, so a later
                // change event reports it as added.
                if (TryComputeFileHash(filePath, out var fileHash))
                {
                    m_FileHashMap[filePath] = fileHash;
                }
            }

            // ChangeToken.OnChange asks for a new token after each firing, so the watch re-arms
            // itself. The directory path is passed as the state argument to OnDirChange. Disposing
            // the returned handle stops the callbacks.
            m_ReloadToken = ChangeToken.OnChange(() => m_FileProvider.Watch(m_FileFilter), OnDirChange, m_DirectoryPath);
        }

        void OnDirChange(string dir)
        {
            lock (k_UpdateLock)
            {
                var updateFiles = new List<FileInfo>();
                var addedFiles = new List<FileInfo>();
                // The list starts with every known path. Each path still found on disk is struck
                // off, so what remains at the end is the deleted files.
                var removedFiles = new List<string>(m_FileHashMap.Keys);

                foreach (var file in Files)
                {
                    // Guards against a file that was deleted between the listing and this point.
                    if (m_FileSystem.FileExists(file))
                    {
                        var fileInfo = m_FileSystem.FileGetInfo(file);
                        var filePath = fileInfo.FullName;

                        // The file is struck off even if hashing fails below, so an unreadable
                        // file keeps its old hash and is reported neither as changed nor as
                        // deleted.
                        removedFiles.Remove(filePath);

                        if (TryComputeFileHash(filePath, out var fileHash))
                        {
                            if (m_FileHashMap.TryGetValue(filePath, out var currentHash))
                            {
                                // The hashes are compared byte by byte. A rewrite with identical
                                // content yields the same hash and is not reported.
                                if (!currentHash.SequenceEqual(fileHash))
                                {
                                    updateFiles.Add(fileInfo);
                                    m_FileHashMap[filePath] = fileHash;
                                }
                            }
                            else
                            {
                                addedFiles.Add(fileInfo);
                                m_FileHashMap[filePath] = fileHash;
                            }
                        }
                    }
                }

                foreach (var removedFile in removedFiles)
                {
                    m_FileHashMap.Remove(removedFile);
                }

                // When nothing differs, no event is raised. For example, a timestamp-only touch of
                // a file produces no event.
                if (addedFiles.Count > 0 || updateFiles.Count > 0 || removedFiles.Count > 0)
                {
                    var eventArgs = new DirectoryUpdateEventArgs(addedFiles, updateFiles, removedFiles);
                    // Handlers run while the static lock is held, so a slow handler delays change
                    // handling for every watcher.
                    OnDirectoryUpdate?.Invoke(this, eventArgs);
                }
            }
        }

        bool TryComputeFileHash(string filePath, out byte[] fileHash)
        {
            // 20 bytes is the SHA-1 length. Callers use the out value only when the method returns
            // true.
            fileHash = new byte[20];
            int retry = 1;
            
            // At most three attempts. After a failed attempt the method sleeps 2, 4 and then 8
            // seconds, so the caller can be blocked for about 14 seconds before false is returned.
            while(retry < 4)
            {
                try
                {
                    // A missing file returns false at once, without retrying. Only exceptions,
                    // such as a file still locked by a writer, cause a retry.
                    if (m_FileSystem.FileExists(filePath))
                    {
                        using (var fs = m_FileSystem.FileOpenRead(filePath))
                        using (var sha1 = SHA1.Create())
                        {
                            fileHash = sha1.ComputeHash(fs);
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    //failed to open file... wait and try again.
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Pow(2,retry)));
                    retry += 1;
                }
            }

            return false;
        }

        public void Dispose()
        {
            (m_FileProvider as IDisposable)?.Dispose();
            // Stops the change-token callbacks, so no further OnDirChange calls are scheduled.
            m_ReloadToken?.Dispose();
        }
    }
    /// <summary>
    /// Deleted entries are plain paths, because the files no longer exist to describe with
    /// FileInfo.
    /// </summary>
    public class DirectoryUpdateEventArgs : EventArgs
    {
        internal DirectoryUpdateEventArgs(IEnumerable<FileInfo> addedFiles, IEnumerable<FileInfo> updateFiles, IEnumerable<string> deletedFiles)
        {
            AddedFiles = addedFiles;
            UpdateFiles = updateFiles;
            DeletedFiles = deletedFiles;
        }

        public IEnumerable<FileInfo> AddedFiles { get; }
        public IEnumerable<FileInfo> UpdateFiles { get; }
        public IEnumerable<string> DeletedFiles { get; }
    }
}
