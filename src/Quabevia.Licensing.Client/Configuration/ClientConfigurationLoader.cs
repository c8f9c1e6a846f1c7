/*
 * Fetches a per-environment JSON configuration over HTTP and keeps a copy on disk as a fallback.
 * LoadRemoteConfigurationAsync tries the download first: a successful download is written to that
 * environment's cache file, and a failed one is replaced by whatever that file holds. Network
 * errors, non-success status codes, cancellation and unparsable JSON are logged and turned into a
 * failed download rather than thrown, so the caller gets either a JObject or null.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Configuration
{
    public class ClientConfigurationLoader : IConfigurationLoader
    {
        private readonly ILogger<ClientConfigurationLoader> m_Logger;
        private HttpClient m_HttpClient;

        public ClientConfigurationLoader(ILogger<ClientConfigurationLoader> logger, HttpClient httpClient)
        {
            m_HttpClient = httpClient;
            m_Logger = logger;
        }

        /// <summary>
        /// Returns null when the download fails and no readable cache file with a JSON object at
        /// its root exists for currentEnvironment. A downloaded configuration is still returned if
        /// caching it fails, because CacheRemoteConfiguration only logs its errors.
        /// </summary>
        public async Task<JObject> LoadRemoteConfigurationAsync(Uri serviceConfigUri, string currentEnvironment, CancellationToken cancellationToken)
        {
            (bool configurationDownloaded, JObject remoteJsonConfiguration) =
                await TryDownloadRemoteConfigurationAsync(serviceConfigUri, currentEnvironment, cancellationToken);

            if (configurationDownloaded)
            {
                CacheRemoteConfiguration(remoteJsonConfiguration, currentEnvironment);
            }
            else
            {
                remoteJsonConfiguration = TryLoadCachedRemoteConfiguration(currentEnvironment);
            }

            return remoteJsonConfiguration;
        }

        public async Task<(bool configurationDownloaded, JObject remoteJsonConfiguration)> TryDownloadRemoteConfigurationAsync(
            Uri serviceConfigBaseUri, string currentEnvironment, CancellationToken cancellationToken)
        {
            var serviceConfigUri = new Uri(serviceConfigBaseUri,
                Uri.UnescapeDataString(serviceConfigBaseUri.AbsolutePath) == "/"
                    ? $"/{currentEnvironment}"
                    : $"{Uri.UnescapeDataString(serviceConfigBaseUri.AbsolutePath)}/{currentEnvironment}");

            try
            {
                Result<string> result = await GetStringContentAsync(serviceConfigUri, cancellationToken);

                if (!result.Success)
                {
                    m_Logger.LogWarning(
                        "Couldn't download remote config from: \"{ServiceConfigUri}\" result is: {Error}",
                        serviceConfigUri, result.Error);

                    return (false, null);
                }

                // JObject.Parse throws a JsonException subtype when the body is not valid JSON or
                // its root is not an object (an array, say), which lands in the first catch.
                var remoteJsonConfiguration = JObject.Parse(result.Value);

                m_Logger.LogInformation("Downloaded remote config from: \"{ServiceConfigUri}\"", serviceConfigUri);
                return (true, remoteJsonConfiguration);
            }
            catch (JsonException e)
            {
                m_Logger.LogWarning(e, "Unable to deserialize remote configuration. Exception: {Exception}", e);
                return (false, null);
            }
            catch (Exception e)
            {
                m_Logger.LogWarning(e, "Unable to download configuration from remote source located at: {ServiceConfigUri}. Exception: {Exception}", serviceConfigUri, e);
                return (false, null);
            }
        }

        async Task<Result<string>> GetStringContentAsync(Uri serviceConfigUri, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, serviceConfigUri);

            try
            {
                using HttpResponseMessage response = await m_HttpClient.SendAsync(request, cancellationToken);

                // Only 2xx responses are read; any other status becomes a failure text of status
                // name and reason phrase, such as "NotFound, Not Found".
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync(cancellationToken);
                    return Result.Ok(content);
                }

                var configDownloadFailure = $"{response.StatusCode}, {response.ReasonPhrase}";
                return Result.Fail<string>(configDownloadFailure);
            }
            catch (Exception e)
            {
                // This also catches cancellation through the token, so a cancelled request becomes
                // a failed Result and the caller falls back to the cache.
                var error = $"An error as occured while fetching config from {serviceConfigUri}: {e.Message}";
                return Result.Fail<string>(error);
            }
        }

        public void CacheRemoteConfiguration(JObject remoteJsonConfiguration, string currentEnvironment)
        {
            // The path depends only on the environment, so each environment keeps one file that
            // each later successful download overwrites.
            var cachedRemoteConfigFilePath = QuabeviaPaths.GetCachedRemoteServicesConfigurationFilePath(currentEnvironment);

            try
            {
                var file = new FileInfo(cachedRemoteConfigFilePath);
                DirectoryInfo directory = file.Directory;

                if (!directory.Exists)
                {
                    directory.Create();
                }

                // Written to a temporary file beside the cache and then moved over it, so a process
                // that ends mid-write leaves the previous cache (or none), never a partial file.
                var temporaryFilePath = cachedRemoteConfigFilePath + ".tmp";
                using (var fileStream = File.Open(temporaryFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var streamWriter = new StreamWriter(fileStream))
                using (var writer = new JsonTextWriter(streamWriter) { Formatting = Formatting.Indented })
                {
                    remoteJsonConfiguration.WriteTo(writer);
                }

                // Without the overwrite flag the move would throw once a cache file already
                // exists.
                File.Move(temporaryFilePath, cachedRemoteConfigFilePath, true);

                m_Logger.LogInformation("Quabevia remote config is updated: \"{CachedRemoteConfigFilePath}\"", cachedRemoteConfigFilePath);
            }
            catch (Exception e)
            {
                // Swallowing the error keeps a failed cache write from discarding the
                // configuration just downloaded.
                m_Logger.LogWarning(e, "Unable to cache remote configuration locally. Expected path: {CachedRemoteConfigFilePath}", cachedRemoteConfigFilePath);
            }
        }

        JObject TryLoadCachedRemoteConfiguration(string currentEnvironment)
        {
            var cachedRemoteConfigFilePath = QuabeviaPaths.GetCachedRemoteServicesConfigurationFilePath(currentEnvironment);

            try
            {
                // A missing file is not logged; it simply yields null.
                if (File.Exists(cachedRemoteConfigFilePath))
                {
                    using var fileStream = File.OpenRead(cachedRemoteConfigFilePath);

                    using var streamReader = new StreamReader(fileStream);
                    using var jsonReader = new JsonTextReader(streamReader);

                    // The as-cast yields null when the cached root is valid JSON but not an
                    // object.
                    return JToken.ReadFrom(jsonReader) as JObject;
                }
            }
            catch (Exception e)
            {
                m_Logger.LogWarning(e, "Unable to deserialize cached remote configuration at {CachedRemoteConfigFilePath}", cachedRemoteConfigFilePath);
            }

            return null;
        }
    }
}
