/*
 * Tests QuabeviaLicenseResolver over license models built in memory. Group builds one entitlement
 * with count "2", optional start, end and update dates, and an optional Legacy.MachineBinding1
 * identifier. License adds one allowed project derived from its path, plus optional revocations.
 * ContextOf decides context matches from a dictionary, so each test controls which groups fit this
 * machine.
 */
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License;
using Xunit;
using LicenseXml = Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.Tests.EntitlementResolver;

public class ResolverTests
{
    /// <summary>Stand-in for the client's validator: every required key must hold the same value.</summary>
    private class ContextOf(Dictionary<string, string> context) : IContextValidator
    {
        public bool IsValidInContext(IContextBoundData data, ContextValidation validation = null) =>
            data.RequiredContext.All(pair => context.TryGetValue(pair.Key, out var value) && value == pair.Value);
        public ContextValidation GetContextValidation(IEntitlementGroup group) => null;
        public void ComputeValidationErrors(IEntitlementGroup group) { }
    }

    private static readonly DateTime k_Now = DateTime.UtcNow;

    private static LicenseXml.EntitlementGroup Group(string id, string entitlement, DateTime? start = null, DateTime? end = null, DateTime? update = null, string machine = null)
    {
        var group = new LicenseXml.EntitlementGroup { Id = id, Context = new LicenseXml.Context { StartDate = start, EndDate = end, UpdateDate = update } };
        if (machine != null)
            group.Context.Identifiers.Add(new Identifier { Type = "Legacy.MachineBinding1", Id = machine });
        group.Entitlements.Add(new LicenseXml.Entitlement { Id = entitlement, Count = "2" });
        return group;
    }

    private static QuabeviaLicense License(string path, IEnumerable<LicenseXml.EntitlementGroup> groups, params string[] revoked)
    {
        var license = new LicenseXml.License { Id = "Terms", Version = "1" };
        // The project name carries the path, so assertions can tell which file supplied a project.
        license.AllowedProjects.Add("project-" + path);
        foreach (var group in groups)
            license.EntitlementGroups.Add(group);
        foreach (var id in revoked)
            license.Revocations.Add(new LicenseXml.Revoke { Id = id, Reason = "refund" });
        return new QuabeviaLicense(license, path);
    }

    [Fact]
    public void OnlyGroupsActiveNowInThisContextGiveEntitlements()
    {
        // Only "active" should survive. "expired" ended yesterday and "future" starts tomorrow.
        // "update-passed" has an update date in the past, and "other-machine" requires binding
        // "other" while the context holds "this". "revoked" matches the context but is revoked by
        // b.xml.
        var licenses = new List<QuabeviaLicense>
        {
            License("a.xml", new[]
            {
                Group("active", "ent.active", start: k_Now.AddDays(-1), end: k_Now.AddDays(1), machine: "this"),
                Group("expired", "ent.expired", end: k_Now.AddDays(-1)),
                Group("future", "ent.future", start: k_Now.AddDays(1)),
                Group("update-passed", "ent.update", update: k_Now.AddDays(-1)),
                Group("other-machine", "ent.other", machine: "other"),
                Group("revoked", "ent.revoked"),
            }),
            License("b.xml", new LicenseXml.EntitlementGroup[0], "revoked"),
        };
        var resolver = new QuabeviaLicenseResolver(licenses, new ContextOf(new() { ["Legacy.MachineBinding1"] = "this" }));

        var found = resolver.FindActiveEntitlements();

        Assert.Equal("ent.active", Assert.Single(found).Identifier);
        // The count comes from the string "2" given in Group.
        Assert.Equal(2, found.Single().Count);
        // Only a.xml's project is expected; b.xml, which has no groups, contributes none.
        Assert.Equal(new[] { "project-a.xml" }, resolver.GetAllowedProjects());
        // Only the revoked group is listed here; the expired, future and other-machine groups are
        // simply inactive.
        var revoked = Assert.Single(resolver.FilteredOutEntitlementGroups);
        Assert.Equal("revoked", revoked.Identifier);
        Assert.Equal(new[] { EntitlementGroupError.RevokedEntitlementGroup }, revoked.ValidationErrors);
    }

    [Fact]
    public void AnEntitlementFoundInTwoGroupsUnderAnotherCaseIsReturnedOnce()
    {
        var resolver = new QuabeviaLicenseResolver(new List<QuabeviaLicense>
        {
            License("a.xml", new[] { Group("first", "ent.a"), Group("second", "ENT.A") }),
        }, new ContextOf(new()));

        // The two identifiers differ only in case, and a single entitlement is expected back.
        Assert.Single(resolver.FindActiveEntitlements("ent.a", "ENT.A"));
    }

    [Fact]
    public void DuplicatedGroupIdsKeepIdenticalCopiesOnce()
    {
        // Both files name the same projects, so copies of "same" are identical; "differs" is not.
        var resolver = new QuabeviaLicenseResolver(new List<QuabeviaLicense>
        {
            License("a.xml", new[] { Group("same", "ent.same"), Group("differs", "ent.one") }),
            License("a.xml", new[] { Group("same", "ent.same"), Group("differs", "ent.two") }),
        }, new ContextOf(new()));

        // The identical copies of "same" are kept once. Both copies of "differs" are dropped
        // because their entitlements differ.
        Assert.Equal(new[] { "same" }, resolver.GetAllEntitlementGroups().Select(g => g.Identifier));
        Assert.All(resolver.FilteredOutEntitlementGroups, g => Assert.Equal(new[] { EntitlementGroupError.DuplicateEntitlementGroup }, g.ValidationErrors));
    }
}
