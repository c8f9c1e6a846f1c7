/*
 * Implements the package service with no source of lists: initialization always succeeds, and
 * every local, bundled or remote lookup gives null, the remote ones as already completed tasks.
 */
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;

namespace Quabevia.Licensing.Client.Services.Package;

/// <summary>
/// A package service that reads no source: it initializes without error and finds no PACL.
/// </summary>
public class NoopPackageService : IPackageService
{
    /// <summary>
    /// Reports success with a null message, so callers go on as if the service were ready.
    /// </summary>
    public bool TryInitialize(out string? errorMessage)
    {
        errorMessage = null;
        return true;
    }

    public PackageAccessControlList? GetPaclWithHighestRevision() => null;

    public PackageAccessControlList? GetLocalPackageAccessControlList() => null;

    public PackageAccessControlList GetBundledPackageAccessControlList() => null;

    /// <summary>
    /// The token and cache flag are ignored, since nothing is fetched.
    /// </summary>
    public Task<PackageAccessControlList?> GetRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false) =>
        Task.FromResult<PackageAccessControlList?>(null);

    public Task<PackageAccessControlList?> FindRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false) =>
        Task.FromResult<PackageAccessControlList?>(null);

    /// <summary>
    /// The given address is never contacted.
    /// </summary>
    public Task<PackageAccessControlList?> GetRemotePackageAccessControlList(Uri remoteUri, CancellationToken cancellation, bool disableCache = false) =>
        Task.FromResult<PackageAccessControlList?>(null);

    public void Dispose()
    {
    }
}
