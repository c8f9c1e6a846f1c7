/*
 * Keeps a package access control list (PACL) available to the licensing client from three sources:
 * an XML resource embedded in the assembly, a cached copy under the user's licenses/packages
 * directory, and remote URLs supplied by PackageServiceConfiguration. Every source is parsed
 * through the injected IPackagesXmlReader. A remote fetch sends a conditional GET using the cached
 * copy's ETag and writes a response over the cached file only after it parses, so the cache file
 * and its ETag file are the state shared by the local and remote paths. TryInitialize creates the
 * cache directory; if it has not run, saving a fetched PACL fails and is only logged.
 */
using System.Diagnostics.Contracts;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementResolver.Package;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Services.Package
{
    public sealed class PackageService : IPackageService, IDisposable
    {
        private readonly ILogger<PackageService> m_Logger;

        internal const string k_PackagesDirectoryName = "packages";
        internal const string k_PackageAccessControlListFileName = "packageAccessControlList.xml";
        /// <summary>
        /// Holds the ETag of the last 200 response, stored next to the cached PACL; the remote
        /// fetch reads it back only while the cached PACL is present and unexpired.
        /// </summary>
        internal const string k_PackageAccessControlListEtagFileName = "packageAccessControlList.etag";

        private readonly HttpClient m_Client;
        private readonly PackageServiceConfiguration m_Config;
        private readonly IPackagesXmlReader m_PackagesXmlReader;

        private readonly string m_PackageAclDir;
        private readonly string m_PackageAclFile;
        private readonly string m_PackageAclEtag;
        private readonly string m_BundledPackageAclResourceName;

        public PackageService(
                ILogger<PackageService> logger,
                PackageServiceConfiguration configuration,
                HttpClient httpClient,
                IPackagesXmlReader packagesXmlReader)
        {
            m_Config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            m_Client = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            m_PackagesXmlReader = packagesXmlReader ?? throw new ArgumentNullException(nameof(packagesXmlReader));
            m_Logger = logger;

            // All three paths are fixed at construction, for example <user
            // directory>/licenses/packages/packageAccessControlList.xml.
            m_PackageAclDir = Path.Combine(QuabeviaPaths.QuabeviaUserDirectory, "licenses", k_PackagesDirectoryName);
            m_PackageAclFile = Path.Combine(m_PackageAclDir, k_PackageAccessControlListFileName);
            m_PackageAclEtag = Path.Combine(m_PackageAclDir, k_PackageAccessControlListEtagFileName);
            // nameof yields only the last identifier, so this is always
            // "Quabevia.Licensing.Client.bundledPackageAccessControlList.xml". It must match the
            // embedded resource name exactly.
            m_BundledPackageAclResourceName = $"{nameof(Quabevia)}.{nameof(Licensing)}.{nameof(Client)}.bundledPackageAccessControlList.xml";
        }

        public bool TryInitialize(out string? errorMessage)
        {
            errorMessage = null;

            // Ensure for existing local PACL directory
            if (!Directory.Exists(m_PackageAclDir))
            {
                // Creation runs only when the directory is missing, so an existing directory is
                // left as it is; any failure here fails initialization with the exception message.
                try
                {
                    Directory.CreateDirectory(m_PackageAclDir);
                    PlatformHelper.DropDirectoryOwnership(m_PackageAclDir);
                }
                catch (Exception e)
                {
                    errorMessage = $"Error while initializing {nameof(PackageService)}. Unable to create local PACL directory: {e.Message}";
                    return false;
                }
            }

            // We should at least have one of the following URL configurations or a local PACL file
            if (!m_Config.TryGetPackageAccessControlListUrl(out _)
             && !m_Config.TryGetServerPackageAccessControlListUrl(out _)
             && !m_Config.TryGetGlobalPackageAccessControlListUrl(out _)
             && GetLocalPackageAccessControlList() == null)
            {
                errorMessage = $"Error while initializing {nameof(PackageService)}. None of the configurations found: "
                             + $"{PackageServiceConfiguration.BaseUrlConfig}, "
                             + $"{PackageServiceConfiguration.GlobalPackageAccessControlListUrlKey}, "
                             + "licensingServiceBaseUrl";
                return false;
            }
            // Returns true with errorMessage left null.
            return true;
        }

        /// <summary>
        /// Get local and bundled PACL and return the one with highest revision number if exists,
        /// otherwise return null.
        /// </summary>
        public PackageAccessControlList? GetPaclWithHighestRevision()
        {
            // The bundled read comes first and throws InvalidOperationException when the resource
            // cannot be read, so this method returns a PACL or throws.
            var bundled = GetBundledPackageAccessControlList();
            var local = GetLocalPackageAccessControlList();

            // A lifted comparison with a null local revision is false, so a missing local PACL or
            // a tie yields bundled; for example, local 5 against bundled 3 returns local, and
            // local 3 against bundled 3 returns bundled.
            return local?.Revision > bundled.Revision ? local : bundled;
        }

        /// <summary>
        /// Get the PACL bundled with the current version of the Launcher.
        /// </summary>
        public PackageAccessControlList GetBundledPackageAccessControlList()
        {
            try
            {
                // Any exception from opening or parsing the resource is caught below and replaced
                // by an InvalidOperationException with a fixed message, so the original exception
                // is neither logged nor kept as an inner exception.
                using (var s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(m_BundledPackageAclResourceName)!)
                {
                    return m_PackagesXmlReader.Read(s);
                }
            }
            catch (Exception)
            {
                m_Logger.LogError("There is no bundled access control list with the current licensing client. Aborting process...");
                throw new InvalidOperationException(
                    "There is no bundled access control list with the current licensing client. " +
                    "Aborting process...");
            }
        }

        public PackageAccessControlList? GetLocalPackageAccessControlList()
        {
            // A missing cache file returns null without logging.
            if (!File.Exists(m_PackageAclFile))
            {
                return null;
            }

            try
            {
                using var s = File.OpenRead(m_PackageAclFile);
                var pacl = m_PackagesXmlReader.Read(s, true);

                // An expired PACL is still returned after the warning, so callers must check
                // IsExpired themselves; the remote fetch uses it to decide whether to send the
                // cached ETag.
                if (pacl.IsExpired())
                {
                    m_Logger.LogWarning("Local PACL file is expired, expiration date: \"{Expiration:O}\"", pacl.Expiration);
                }

                return pacl;
            }
            catch (Exception e)
            {
                // A corrupt or unreadable cache file is logged and then handled like a missing
                // one, returning null.
                m_Logger.LogError("Error occurred while reading local PACL: {PackageAclFile}, message: {e.Message}", m_PackageAclFile, e.Message);
            }

            return null;
        }

        public async Task<PackageAccessControlList?> GetRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false)
        {
            // Uses only the base URL setting; unlike FindRemotePackageAccessControlList it does
            // not fall back to the global or server URL.
            if (!m_Config.TryGetPackageAccessControlListUrl(out var remoteUri))
            {
                return null;
            }

            return await GetRemotePackageAccessControlList(remoteUri, cancellation, disableCache);
        }

        public async Task<PackageAccessControlList?> FindRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false)
        {
            // Tries the URLs in queue order (base or global first, then server) and returns the
            // first non-null result. Once the token is cancelled, each attempt returns null, so
            // the loop ends with null.
            var fetchUrls = m_Config.GetPackageAccessControlListFetchingUrls();
            foreach (var fetchUrl in fetchUrls)
            {
                var remotePacl = await GetRemotePackageAccessControlList(fetchUrl, cancellation, disableCache).ConfigureAwait(false);
                if (remotePacl != null)
                {
                    return remotePacl;
                }
            }

            return null;
        }

        public async Task<PackageAccessControlList?> GetRemotePackageAccessControlList(Uri remoteUri, CancellationToken cancellation, bool disableCache = false)
        {
            // Stays null unless a response body is parsed, and is the value returned at the end.
            PackageAccessControlList? remotePackageAccessControlList = null;
            m_Logger.LogInformation("Getting PACL from remote uri: \"{RemoteUri}\" ...", remoteUri);
            using var request = new HttpRequestMessage(HttpMethod.Get, remoteUri);

            // Stays null when disableCache is true because the assignment in the condition below
            // is skipped. A 304 can only answer a request that carried If-None-Match, so it
            // returns the PACL loaded here.
            PackageAccessControlList? currentPackageAccessControlList = null;

            // The ETag is sent only when caching is enabled, the cached PACL loads, the ETag file
            // exists and the PACL has not expired; an expired cache always forces a full download.
            if (!disableCache &&
                (currentPackageAccessControlList = GetLocalPackageAccessControlList()) != null &&
                File.Exists(m_PackageAclEtag) &&
                !currentPackageAccessControlList.IsExpired())
            {
                m_Logger.LogInformation("Local PACL revision: {PaclRevision}", currentPackageAccessControlList.Revision);

                try
                {
                    var etagContents = await File.ReadAllTextAsync(m_PackageAclEtag, cancellation).ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(etagContents))
                    {
                        request.Headers.Add("If-None-Match", etagContents);
                    }

                    if (cancellation.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // A failed ETag read is logged and the request goes out without If-None-Match,
                    // so it becomes a full download.
                    m_Logger.LogError("An error occurred while reading local ETag file: \"{PackageAclEtag}\", message: {Message}",
                                                     m_PackageAclEtag, e.Message);
                }
            }

            try
            {
                // Network errors and cancellation make SendAsync throw; the outer catch logs them
                // and the method returns null.
                using var response = await m_Client.SendAsync(request, cancellation).ConfigureAwait(false);

                if (cancellation.IsCancellationRequested)
                {
                    return null;
                }

                // Returns the cached PACL loaded above and writes no files.
                if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    m_Logger.LogInformation("Skipping download. No difference between local and remote ETag (uri: \"{RemoteUri}\", ETag: {request.Headers.IfNoneMatch})",
                                                     remoteUri, request.Headers.IfNoneMatch);
                    return currentPackageAccessControlList;
                }
                // Any status other than 200 or 304, including other 2xx codes, returns null and
                // leaves the cache untouched.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    m_Logger.LogError("Download failed! uri: \"{RemoteUri}\", status code: {response.StatusCode}", remoteUri, response.StatusCode);
                    return null;
                }

                var eTag = response.Headers.ETag;
                if (eTag != null)
                {
                    // Tag keeps its surrounding quotes, so the stored text can be sent back
                    // unchanged as If-None-Match. It is written before the body is parsed.
                    await File.WriteAllTextAsync(m_PackageAclEtag, eTag.Tag, System.Text.Encoding.ASCII, cancellation).ConfigureAwait(false);

                    if (cancellation.IsCancellationRequested)
                    {
                        m_Logger.LogInformation("Cancellation has been requested: During writing ETag");
                        return null;
                    }
                }

                // Before copying to the final local PACL file, we check that we can read and decode it first.
                await using (var memoryStreamCopy = new MemoryStream())
                {
                    // The whole body is buffered in memory so it can be parsed first and then
                    // copied again to the cache file.
                    await response.Content.CopyToAsync(memoryStreamCopy).ConfigureAwait(false);
                    if (cancellation.IsCancellationRequested)
                    {
                        return null;
                    }

                    // Rewinds the buffer after the copy so the parser starts at the first byte.
                    memoryStreamCopy.Seek(0, SeekOrigin.Begin);
                    try
                    {
                        // A parse exception is logged and leaves the result null, which the check
                        // below turns into a null return with the cache file untouched.
                        remotePackageAccessControlList = m_PackagesXmlReader.Read(memoryStreamCopy, true);
                        if (cancellation.IsCancellationRequested)
                        {
                            m_Logger.LogInformation("Cancellation has been requested: During reading PACL response");
                            return null;
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger.LogError("An error occurred while reading PACL response, message: {Message}", e.Message);
                    }

                    if (remotePackageAccessControlList == null)
                    {
                        m_Logger.LogError("Could not read PACL response");
                        return null;
                    }

                    try
                    {
                        // File.Create truncates the existing cache file, and this is reached only
                        // after the response parsed.
                        await using (FileStream packageAclFileStream = File.Create(m_PackageAclFile))
                        {
                            memoryStreamCopy.Seek(0, SeekOrigin.Begin);
                            await memoryStreamCopy.CopyToAsync(packageAclFileStream, cancellation).ConfigureAwait(false);

                            if (cancellation.IsCancellationRequested)
                            {
                                m_Logger.LogInformation("Cancellation has been requested: During writing PACL");
                                // Returns null even though the file may already hold the new PACL.
                                return null;
                            }
                            m_Logger.LogInformation("New PACL file is written successfully from remote uri: \"{RemoteUri}\"", remoteUri);
                        }
                    }
                    catch (Exception e)
                    {
                        // A save failure is only logged; the parsed PACL is still returned even
                        // though the cache keeps its old contents.
                        m_Logger.LogError(e, "An error occurred while saving the PACL to local file: \"{PackageAclFile}\"", m_PackageAclFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Covers the send, the ETag write and the buffering; an exception there returns
                // null because parsing has not yet set the result.
                m_Logger.LogError(e, "An error occurred while getting remote PACL file");
            }

            return remotePackageAccessControlList;
        }

        public void Dispose()
        {
            // Disposes the HttpClient passed to the constructor, so this service owns that client.
            m_Client?.Dispose();
        }
    }
}
