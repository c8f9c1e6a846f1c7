using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Removes the files of floating leases that no process tracks any more (see
    /// CrossProcessFloating.IsTracked), e.g. left behind by a client that ended without returning
    /// its lease. Borrowed leases and every other licence file are kept.
    /// </summary>
    public class InactiveLicenseFileCleaner
    {
        private readonly ILogger<InactiveLicenseFileCleaner> m_Logger;
        private readonly IEntitlementResolverProvider m_ResolverProvider;

        public InactiveLicenseFileCleaner(ILogger<InactiveLicenseFileCleaner> logger, IEntitlementResolverProvider resolverProvider)
        {
            m_Logger = logger;
            m_ResolverProvider = resolverProvider;
        }

        /// <summary>
        /// Deletes the inactive floating lease files the resolver holds and, when any went, updates
        /// the resolver.
        /// </summary>
        public void RemoveInactiveLicenseFiles()
        {
            var inactive = m_ResolverProvider.GetAllEntitlementGroupsDetails()
                .OfType<QuabeviaLicenseEntitlementGroup>()
                .Where(group => group.LicenseType == LicenseType.Floating && !string.IsNullOrEmpty(group.LeaseToken)
                    && !CrossProcessFloating.IsTracked(group.LeaseToken))
                .Select(group => group.Path)
                .Distinct()
                .ToList();

            foreach (var path in inactive)
            {
                try
                {
                    File.Delete(path);
                    m_Logger.LogInformation("Removed inactive floating license file: {Path}", path);
                }
                catch (Exception e)
                {
                    m_Logger.LogWarning("Could not remove inactive floating license file {Path}: {Message}", path, e.Message);
                }
            }

            if (inactive.Count > 0)
            {
                var result = m_ResolverProvider.UpdateResolver();
                if (!result.Success)
                    m_Logger.LogError("Could not update licensing resolver. Details: {Error}", result.Error);
            }
        }
    }
}
