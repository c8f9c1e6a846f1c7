/*
 * Tests how a ULF becomes an entitlement group. Feature numbers map to editor entitlements, and a
 * stop date bounds validity while an update date does not. Machine bindings become the required
 * context unless the hardware check is off. NewUlf builds a minimal ULF from the given bindings,
 * features and flags, with DeveloperData holding a serial.
 */
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Ulf;
using Xunit;

namespace Quabevia.Licensing.Tests.EntitlementResolver;

public class UlfTests
{
    private static UlfLicenseXml NewUlf(int[] features, string stopDate = null, bool noHardwareCheck = false, params (int Key, string Value)[] bindings)
    {
        var ulf = new UlfLicenseXml { License = new License { Id = "Terms", MachineID = new StringValue { Value = "machine" } } };
        foreach (var (key, value) in bindings)
            ulf.License.MachineBindings.Add(new Binding { Key = key, Value = value });
        foreach (var feature in features)
            ulf.License.Features.Add(new IntValue { Value = feature, ValueSpecified = true });
        if (stopDate != null)
            ulf.License.StopDate = new StringValue { Value = stopDate };
        if (noHardwareCheck)
            ulf.License.NoHardwareCheck = new BooleanValue { Value = true, ValueSpecified = true };
        // DeveloperData: 4 bytes, then the serial in UTF-8.
        ulf.License.DeveloperData = new StringValue { Value = Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }.Concat("E3-SERIAL"u8.ToArray()).ToArray()) };
        return ulf;
    }

    [Theory]
    [InlineData(new[] { (int)UlfLicenseFeatures.UnityProEdition }, new[] { EditorEntitlements.UseEditor, EditorEntitlements.UseLegacyProFlag })]
    [InlineData(new[] { (int)UlfLicenseFeatures.Hmi_Qnx }, new[] { EditorEntitlements.BuildForHMIQnx })]
    [InlineData(new[] { 999 }, new string[0])]
    public void FeatureFlagsGiveEntitlements(int[] features, string[] entitlements)
    {
        // One binding is always given, because a ULF without any makes UlfLicense throw, as the
        // last test shows.
        var group = new UlfLicenseEntitlementGroup(new UlfLicense(NewUlf(features, bindings: (1, "cpu"))));

        // Both sides are sorted, so the order of the entitlements does not matter.
        Assert.Equal(entitlements.OrderBy(e => e), group.Entitlements.Select(e => e.Identifier).OrderBy(e => e));
        Assert.Equal("E3-SERIAL", group.Identifier);
        Assert.True(((IEntitlementGroup)group).IsUlf);
    }

    [Fact]
    public void StopDateBoundsTheGroupAndMarksItTimeLimited()
    {
        IEntitlementGroup group = new UlfLicenseEntitlementGroup(new UlfLicense(NewUlf(new[] { (int)UlfLicenseFeatures.UnityProEdition }, "2020-01-01", bindings: (1, "cpu"))));

        Assert.Contains(group.Entitlements, e => e.Identifier == EditorEntitlements.UseTimeLimitedLicense);
        // With a stop date of 2020-01-01, 2019-12-31 is inside the bound and the current time is
        // past it.
        Assert.False(group.IsValidAt(DateTime.UtcNow));
        Assert.True(group.IsValidAt(new DateTime(2019, 12, 31, 0, 0, 0, DateTimeKind.Utc)));
        Assert.True(group.IsEndDateExpired());
    }

    [Fact]
    public void UpdateDateNeverExpiresAUlf()
    {
        var ulf = NewUlf(new int[0], bindings: (1, "cpu"));
        // The update date is already past, yet the group must stay valid and not report it as
        // expired.
        ulf.License.UpdateDate = new StringValue { Value = "2020-01-01" };
        IEntitlementGroup group = new UlfLicenseEntitlementGroup(new UlfLicense(ulf));

        Assert.True(group.IsValidAt(DateTime.UtcNow));
        Assert.False(group.IsUpdateDateExpired());
    }

    [Fact]
    public void MachineBindingsBecomeTheRequiredContextUnlessHardwareCheckIsOff()
    {
        // Binding 4 has an empty value and is expected to be left out; the others become
        // "Legacy.MachineBinding" plus their key.
        var bindings = new[] { (1, "cpu"), (2, "board"), (4, ""), (5, "mac") };

        var bound = new UlfLicenseEntitlementGroup(new UlfLicense(NewUlf(new int[0], bindings: bindings)));
        // The same bindings are used with NoHardwareCheck set, which should leave the required
        // context empty.
        var unbound = new UlfLicenseEntitlementGroup(new UlfLicense(NewUlf(new int[0], noHardwareCheck: true, bindings: bindings)));

        Assert.Equal(new Dictionary<string, string> { ["Legacy.MachineBinding1"] = "cpu", ["Legacy.MachineBinding2"] = "board", ["Legacy.MachineBinding5"] = "mac" }, bound.RequiredContext);
        Assert.Empty(unbound.RequiredContext);
        // A ULF with no bindings at all is refused when it is loaded.
        Assert.Throws<InvalidDataException>(() => new UlfLicense(NewUlf(new int[0])));
    }
}
