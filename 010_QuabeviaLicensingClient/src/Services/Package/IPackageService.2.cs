using System;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Audit;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;
using System.Net.Http;
using System.Threading;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema.Validation;
using Quabevia.Licensing.Infrastructure;
using System.Net.Http.Json;

namespace Quabevia.Licensing.Client.Services.Package
{
    public interface IPackageService : IDisposable
    {
        bool TryInitialize(out string errorMessage);
        /// <summary>
        /// Picks the newest list by revision from the available sources.
        /// </summary>
        PackageAccessControlList GetPaclWithHighestRevision();
        PackageAccessControlList GetBundledPackageAccessControlList();
        PackageAccessControlList GetLocalPackageAccessControlList();
        /// <summary>
        /// Set disableCache to skip any cached copy and fetch a fresh list.
        /// </summary>
        Task<PackageAccessControlList> FindRemotePackageAccessControlList(CancellationToken cancellation, bool disableCache = false);
        Task<PackageAccessControlList> GetRemotePackageAccessControlList(Uri remoteUri, CancellationToken cancellation, bool disableCache = false);
    }
}
