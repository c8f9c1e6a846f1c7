/*
 * Exposes the current IResolver. UpdateResolver takes optional license files and an optional
 * resolver, both null by default, and reports success through a Result. License filters are
 * functions that return a Result for a QuabeviaLicense, and OnResolverChanged delivers a list of
 * group change details.
 */
using System;
using System.Collections.Generic;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services
{
    public interface IEntitlementResolverProvider : IDisposable
    {
        IResolver Resolver { get; }
        void AddLicenseFilter(Func<EntitlementResolver.License.QuabeviaLicense, Result> filter);
        IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsDetails();
        Result UpdateResolver(IEnumerable<string> licenseFiles = null, IResolver resolver = null);
        event Action<IList<EntitlementGroupChangeDetails>> OnResolverChanged;
    }
}
