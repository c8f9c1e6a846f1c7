/*
 * Fills a FakeResolverProvider with one valid assigned group and one floating group marked
 * revoked, then calls both detail controllers resolved through AddMultiClientPipeServer. The
 * groups report must list both groups in insertion order with their status, type, path, manual
 * flag, hash, date and errors. The entitlement report must contain only the valid group's two
 * entitlements.
 */
using Microsoft.Extensions.DependencyInjection;
using Quabevia.Licensing.Client;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Ipc.Messages;
using Xunit;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

public class EntitlementDetailsTests
{
    [Fact]
    public void GroupsDetailsReportEveryGroupWhileEntitlementDetailsListOnlyTheValidGroups()
    {
        var valid = Groups.Make("group-valid", LicenseType.Assigned, "/licenses/manual.xml", entitlements: ["quabevia.editor.pro", "quabevia.extra"]);
        var revoked = Groups.Make("group-revoked", LicenseType.Floating, leaseToken: "token", updateDate: new DateTime(2027, 1, 2, 3, 4, 5, DateTimeKind.Utc), entitlements: ["quabevia.other"]);
        // The fake context validator accepts everything and computes no errors, so the group is
        // "Invalid" only because of this error added by hand.
        revoked.ValidationErrors.Add(EntitlementGroupError.RevokedEntitlementGroup);
        var mapper = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IEntitlementResolverProvider>(new FakeResolverProvider(valid, revoked))
            .AddMultiClientPipeServer()
            .BuildServiceProvider()
            .CreateScope().ServiceProvider.GetRequiredService<IControllerMapper>();

        var groups = (EntitlementGroupsDetailsResponse)mapper.GetController("EntitlementGroupsDetailsRequest", new PipeContext())
            .HandleRequest(new EntitlementGroupsDetailsRequest());
        var details = (EntitlementDetailsResponse)mapper.GetController("EntitlementDetailsRequest", new PipeContext())
            .HandleRequest(new EntitlementDetailsRequest());

        Assert.Equal(200, groups.ResponseCode);
        Assert.Equal(["group-valid", "group-revoked"], groups.EntitlementGroupsDetails.Select(g => g.EntitlementGroupId));
        var first = groups.EntitlementGroupsDetails[0];
        Assert.Equal(("Valid", "Assigned", "/licenses/manual.xml", true, valid.IdentifierHash), (first.Status, first.LicenseType, first.LicenseFilePath, first.IsManual, first.EntitlementGroupIdHash));
        Assert.Empty(first.ValidationErrors);
        var second = groups.EntitlementGroupsDetails[1];
        // The update date is reported in round-trip UTC form: 2027-01-02 03:04:05 becomes
        // "2027-01-02T03:04:05.0000000Z".
        Assert.Equal(("Invalid", "Floating", false, "2027-01-02T03:04:05.0000000Z"), (second.Status, second.LicenseType, second.IsManual, second.UpdateDate));
        Assert.Equal(("RevokedEntitlementGroup", "Revoked entitlement group"), (second.ValidationErrors.Single().Code, second.ValidationErrors.Single().Message));

        Assert.Equal(200, details.ResponseCode);
        // Sorted by id because only the set of entitlements is pinned, not their order. Each one
        // has a count of 1.
        Assert.Equal([("quabevia.editor.pro", "group-valid", 1), ("quabevia.extra", "group-valid", 1)],
            details.EntitlementDetails.Select(e => (e.EntitlementId, e.EntitlementGroupId, e.Count)).OrderBy(e => e.EntitlementId));
    }
}
