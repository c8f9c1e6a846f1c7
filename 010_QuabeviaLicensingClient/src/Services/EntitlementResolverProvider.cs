using System;
using System.Collections.Generic;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class EntitlementResolverProvider : IEntitlementResolverProvider
    {
        public EntitlementResolverProvider() => throw new NotImplementedException();

        public IResolver Resolver => throw new NotImplementedException();
        public void AddLicenseFilter(Func<EntitlementResolver.License.QuabeviaLicense, Result> filter) => throw new NotImplementedException();
        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsDetails() => throw new NotImplementedException();
        public Result UpdateResolver(IEnumerable<string> licenseFiles = null, IResolver resolver = null) => throw new NotImplementedException();
        public event Action<IList<EntitlementGroupChangeDetails>> OnResolverChanged
        {
            add => throw new NotImplementedException();
            remove => throw new NotImplementedException();
        }
        public void Dispose() => throw new NotImplementedException();
    }
}
