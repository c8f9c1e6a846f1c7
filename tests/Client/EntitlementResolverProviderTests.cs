/*
 * Feeds EntitlementResolverProvider a series of ManualResolver instances and checks the changes
 * that OnResolverChanged reports for each swap, measured against the groups of the previous
 * resolver. Update builds the resolver, clears the recorded events and swaps the resolver in. It
 * then flattens every change to its reason followed by the group identifiers.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Helpers;
using Quabevia.Licensing.EntitlementResolver;
using Xunit;
using static Quabevia.Licensing.Tests.Client.ContextValidatorTests;

namespace Quabevia.Licensing.Tests.Client;

public class EntitlementResolverProviderTests
{
    [Fact]
    public void EachUpdateRaisesTheGroupChangesSinceThePreviousOne()
    {
        var validator = new ContextValidator(k_Machine, NullLogger<ContextValidator>.Instance);
        using var provider = new EntitlementResolverProvider(NullLogger<EntitlementResolverProvider>.Instance, NullLoggerFactory.Instance,
            new LicenseFilesMapper(NullLogger<LicenseFilesMapper>.Instance, new LicensePublicKeyCertificateStore()), validator);
        var raised = new List<IList<EntitlementGroupChangeDetails>>();
        provider.OnResolverChanged += raised.Add;

        IList<string> Update(params IEntitlementGroup[] groups)
        {
            var resolver = new ManualResolver(validator);
            foreach (var group in groups)
                resolver.AddEntitlementGroup(group);
            raised.Clear();
            Assert.True(provider.UpdateResolver(resolver: resolver).Success);
            Assert.Same(resolver, provider.Resolver);
            Assert.Equal(groups, provider.GetAllEntitlementGroupsDetails());
            return raised.SelectMany(changes => changes)
                .Select(change => $"{change.ChangeReason}: {string.Join(",", change.EntitlementGroups.Select(g => g.Identifier))}").ToList();
        }

        Assert.Equal(new[] { "FirstLoad: a" }, Update(Group("a")));
        // The same group again, rebuilt as a new object, reports no change.
        Assert.Empty(Update(Group("a")));
        // Group a now holds com.example.pro instead of UseEditor, so one update reports its
        // entitlements as both added and removed, next to the new group b.
        Assert.Equal(new[] { "EntitlementGroupAdded: b", "EntitlementsAdded: a", "EntitlementsRemoved: a" },
            Update(Group("a", "com.example.pro"), Group("b")));
        var moved = Group("a", "com.example.pro", new Dictionary<string, string> { { "Legacy.MachineBinding1", "cpu-2" } });
        // Dropping b and giving a a binding of cpu-2, which the machine does not have, reports the
        // removal and the changed validation errors, and leaves no group valid in context.
        Assert.Equal(new[] { "EntitlementGroupRemoved: b", "ValidationErrorsModified: a" },
            Update(moved));
        Assert.Equal(new[] { EntitlementGroupError.LicenseInvalidBindings }, moved.ValidationErrors);
        Assert.Empty(provider.Resolver.GetAllEntitlementGroupsValidInContext());
    }
}
