using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;

namespace Quabevia.Licensing.Client.Services.Package;

/// <summary>
/// This package service is used to retrieve and update the Package Access Control List (PACL) for the produces supported by the node-locked Personal License.
/// The PACL which keeps track of the produces that the license is entitled to use is stored within the license file itself.
/// There are two ways to update the PACL for the license:
///   1. Retrieve and update the PACL from the PACL server manually via Quabevia licensing center. (support offline)
///   2. Re-generate the licensing file using the Quabevia licensing center server. (not support offline)
/// For the first way, we can periodically copy the license file from the licensing server to a configured directory and pass the configured directory URL (file:// based) as the config to packageAccessControlListBaseUrl.
/// For the second way, we can pass the Quabevia licensing server as a config to licensingServiceBaseUrl and WAN network is required for this option.
/// </summary>
/// <remarks>
/// Fetch PACL priority: packageAccessControlListBaseUrl (or the global PACL URL) > licensingServiceBaseUrl
/// </remarks>
public interface IPackageService : IDisposable
{
    /// <summary>
    /// Initialize the PACL configured by the global config and by services custom config
    /// </summary>
    /// <param name="errorMessage">The initialization error message</param>
    bool TryInitialize(out string? errorMessage);

    /// <summary>
    /// Find the PACL with the highest revision between the local PACL and the bundled PACL.
    /// </summary>
    PackageAccessControlList? GetPaclWithHighestRevision();

    /// <summary>
    /// Get the PACL from the local package folder.
    /// </summary>
    PackageAccessControlList? GetLocalPackageAccessControlList();

    /// <summary>
    /// Get the PACL bundled with the current version of Launcher.
    /// </summary>
    PackageAccessControlList GetBundledPackageAccessControlList();

    /// <summary>
    /// Get the PACL the package config URL, there is no fallback when the package config URL is not configured or get PACL from this service fails.
    /// </summary>
    /// <param name="disableCache">Should disable cache or not</param>
    /// <returns>The PACL data, could be null</returns>
    Task<PackageAccessControlList?> GetRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false);

    /// <summary>
    /// Try to get the PACL following by the URL list order from the package config, there is no fallback when the package config URL is not configured or all sources are failed to get PACL.
    /// </summary>
    Task<PackageAccessControlList?> FindRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false);

    /// <summary>
    /// Get PACL from remote URL, the local cache PACL will be returned if the remote PACL is not modified by default.
    /// </summary>
    /// <param name="disableCache">Should disable cache or not</param>
    /// <returns>The PACL data, could be null</returns>
    Task<PackageAccessControlList?> GetRemotePackageAccessControlList(Uri remoteUri, CancellationToken cancellation, bool disableCache = false);
}
