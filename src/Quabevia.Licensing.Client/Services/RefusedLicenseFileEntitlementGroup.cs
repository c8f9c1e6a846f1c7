using System;
using System.Collections.Generic;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Stands for a licence file that could not be used (unreadable, unsigned, signature not
    /// trusted, ...) in EntitlementResolverProvider.GetAllEntitlementGroupsDetails. It grants
    /// nothing; its only content is the file path, which is also its Identifier (so that group
    /// changes can be tracked per file), and the error telling why the file was refused.
    /// </summary>
    public class RefusedLicenseFileEntitlementGroup : IEntitlementGroup
    {
        public RefusedLicenseFileEntitlementGroup(string path, EntitlementGroupError error)
        {
            Path = path;
            ValidationErrors = new List<EntitlementGroupError> { error };
        }

        public string Identifier => Path;
        public string Path { get; }
        public IList<EntitlementGroupError> ValidationErrors { get; }
        public IEnumerable<KeyValuePair<string, string>> RequiredContext { get; } = Array.Empty<KeyValuePair<string, string>>();
        public DateTime? ValidFrom => null;
        public DateTime? ValidTo => null;
        public DateTime? UpdateDate => null;
        public DateTime LastUpdateTime => DateTime.MinValue;
        public IEnumerable<EntitlementResolver.License.Entitlement> Entitlements { get; } = Array.Empty<EntitlementResolver.License.Entitlement>();
        public LicenseType? LicenseType => null;
        public string ProductName => null;
        public string ProductType => null;
        public IList<string> AllowedProjects { get; } = Array.Empty<string>();
        public IList<string> WhiteListFeatures { get; } = Array.Empty<string>();
        public DateTime? SubscriptionEndDate => null;
        public DateTime? LastActivationDate => null;
    }
}
