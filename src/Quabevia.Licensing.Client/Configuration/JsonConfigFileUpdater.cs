/*
 * Queues key/value updates in memory and writes them into a JSON config file on demand.
 * AddOrUpdate keeps the latest value per key, and TrySave takes a named mutex built from the file
 * path. It then creates the file as "{}" if absent, applies the queued pairs through
 * JsonConfigurationData and writes the result back. Updaters given the same path string share one
 * lock, and Dispose releases the mutex handle.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Configuration
{
    public sealed class JsonConfigFileUpdater : IConfigFileUpdater, IDisposable
    {
        /// <summary>
        /// Pending updates keyed by config key; a later value for a key replaces the earlier one
        /// until a save removes it.
        /// </summary>
        private ConcurrentDictionary<string, object> m_QueuedUpdates = new ConcurrentDictionary<string, object>();
        private string m_ConfigFilePath;
        private IFileSystem m_FileSystem;
        private Mutex m_Mutex;

        public JsonConfigFileUpdater(string configFilePath, IFileSystem fileSystem)
        {
            if (string.IsNullOrWhiteSpace(configFilePath))
            {
                throw new ArgumentException("Configuration file path can not be null or empty.", nameof(configFilePath));
            }

            m_FileSystem = fileSystem;

            m_ConfigFilePath = configFilePath;

            // Not initially owned, so the mutex is held only while TrySave runs.
            m_Mutex = new Mutex(false, GetStableMutexName(m_ConfigFilePath));
        }

        private static string GetStableMutexName(string path)
        {
            // Hashing gives a fixed 64-character hex name with no path characters, whatever the
            // path's length.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(path)));
        }

        public IConfigFileUpdater AddOrUpdate(string key, object value)
        {
            // Both factories ignore their arguments and return value, so this simply sets the key.
            m_QueuedUpdates.AddOrUpdate(
                key: key,
                addValueFactory: (string v) => { return value; },
                updateValueFactory: (string k, object v) => { return value; });

            return this;
        }

        public bool TrySave(out string errorMessage)
        {
            errorMessage = string.Empty;

            // An empty queue returns true without touching the mutex or the file.
            if (m_QueuedUpdates.Count == 0)
            {
                return true;
            }

            try
            {
                m_Mutex.WaitOne();

                if (!m_FileSystem.FileExists(m_ConfigFilePath))
                {
                    m_FileSystem.EnsureDirectoryPathToFile(m_ConfigFilePath);
                    m_FileSystem.WriteAllText(m_ConfigFilePath, "{}");
                }

                var configuration = new JsonConfigurationData(File.ReadAllText(m_ConfigFilePath));

                // A snapshot, so the writes and the later removals cover the same pairs.
                var queued = m_QueuedUpdates.ToArray();
                foreach (var (key, value) in queued)
                {
                    configuration.SetValue(key, value);
                }

                m_FileSystem.WriteAllText(m_ConfigFilePath, configuration.JsonString);

                // The written pairs are removed only after the write, so a failed save keeps the
                // updates for a later retry, and a value queued during the save waits for the next.
                foreach (var pair in queued)
                {
                    // Removes the key only if its value still equals the written one, so a newer
                    // value stays queued.
                    m_QueuedUpdates.TryRemove(pair);
                }

                return true;
            }
            catch (Exception exception)
            {
                // Any failure is reported as false with this message, and the queue stays intact.
                errorMessage = "An unexpected error has occurred while updating config in " + m_ConfigFilePath + ". Message: " + exception.Message;
                return false;
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }

        public void Dispose()
        {
            m_Mutex?.Dispose();
        }
    }
}
