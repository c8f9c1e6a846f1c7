/*
 * Tests ContextValidator against the fixed machine context k_Machine, using Group to build
 * one-entitlement licence groups with chosen bindings and day offsets. The theory checks that
 * computing validation errors twice still leaves each error only once, and that only binding
 * errors make a group invalid in context. The fact checks the detailed report of a context
 * validation. Other test classes also use Group and k_Machine through a static import.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using LicenseType = Quabevia.Licensing.EntitlementResolver.License.Xml.Schema.LicenseType;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

public class ContextValidatorTests
{
    /// <summary>
    /// The machine's context: binding key 1 reads cpu-1 and the user is alice. A group that binds
    /// Legacy.MachineBinding4, which this context lacks, is reported as having no supported key.
    /// </summary>
    internal static readonly ManualContextProvider k_Machine = new() { { "Legacy.MachineBinding1", "cpu-1" }, { "EnvironmentUser", "alice" } };

    internal static QuabeviaLicenseEntitlementGroup Group(string id, string entitlement = EditorEntitlements.UseEditor, IDictionary<string, string> context = null,
        int? fromDays = null, int? toDays = null, int? updateDays = null)
    {
        // Turns a day offset into a UTC time that far from now, so -1 gives yesterday; a null
        // offset stays null, which leaves that date unset.
        DateTime? Day(int? days) => days.HasValue ? DateTime.UtcNow.AddDays(days.Value) : null;
        return new QuabeviaLicenseEntitlementGroup("/licenses/" + id + ".xml", DateTime.UtcNow, id, Day(fromDays), Day(toDays), Day(updateDays), null,
            new[] { new Entitlement(entitlement) }, context ?? new Dictionary<string, string>(), LicenseType.Assigned, "Product", "None", null,
            new List<string>(), new List<string>());
    }

    [Theory]
    [InlineData("Legacy.MachineBinding1", "cpu-1", null, null, null, new EntitlementGroupError[0])]
    [InlineData("Legacy.MachineBinding1", "cpu-2", null, null, null, new[] { EntitlementGroupError.LicenseInvalidBindings })]
    [InlineData("Legacy.MachineBinding4", "disk", null, null, null, new[] { EntitlementGroupError.LicenseInvalidBindings })]
    [InlineData("EnvironmentUser", "bob", null, null, null, new[] { EntitlementGroupError.LicenseInvalidBindings })]
    [InlineData(null, null, -10, -1, null, new[] { EntitlementGroupError.LicenseGroupIsExpired })]
    [InlineData(null, null, 1, 10, null, new[] { EntitlementGroupError.LicenseGroupStartInFuture })]
    [InlineData(null, null, -10, 10, -1, new[] { EntitlementGroupError.LicenseGroupOfflineValidityPeriodIsExpired })]
    public void ComputesEachValidationErrorOnce(string key, string value, int? fromDays, int? toDays, int? updateDays, EntitlementGroupError[] expected)
    {
        var validator = new ContextValidator(k_Machine, NullLogger<ContextValidator>.Instance);
        // A null key gives the group an empty context, so only the date rows can produce errors.
        var context = key == null ? null : new Dictionary<string, string> { { key, value } };
        var group = Group("group", context: context, fromDays: fromDays, toDays: toDays, updateDays: updateDays);

        validator.ComputeValidationErrors(group);
        // The second call must not append the same errors again; the equality below would fail on
        // a repeated entry.
        validator.ComputeValidationErrors(group);

        Assert.Equal(expected, group.ValidationErrors);
        // Date errors such as expiry leave the group valid in context; only LicenseInvalidBindings
        // makes it invalid.
        Assert.Equal(!expected.Contains(EntitlementGroupError.LicenseInvalidBindings), validator.IsValidInContext(group));
    }

    [Fact]
    public void ContextValidationNamesTheMismatchedKeysWithoutTheirValues()
    {
        var validator = new ContextValidator(k_Machine, NullLogger<ContextValidator>.Instance);
        // Key 1 mismatches (cpu-2 against cpu-1) while EnvironmentUser matches, so only the legacy
        // machine binding fails.
        var legacy = Group("legacy", context: new Dictionary<string, string> { { "Legacy.MachineBinding1", "cpu-2" }, { "EnvironmentUser", "alice" } });
        var unsupported = Group("unsupported", context: new Dictionary<string, string> { { "Legacy.MachineBinding4", "disk" } });

        var legacyValidation = validator.GetContextValidation(legacy);
        var unsupportedValidation = validator.GetContextValidation(unsupported);

        Assert.True(legacyValidation.IsLegacyMachineBindingFailedValidation);
        Assert.False(legacyValidation.IsNonLegacyMachineBindingRelatedFailedValidation);
        Assert.False(legacyValidation.NoLicenseContextKeySupported);
        Assert.Equal(new[] { "Legacy.MachineBinding1" }, legacyValidation.BindingMismatches.Keys);
        // The mismatch values must carry neither the licence's value nor the machine's, both of
        // which contain cpu.
        Assert.DoesNotContain("cpu", string.Join(",", legacyValidation.BindingMismatches.Values));
        Assert.Equal(LicenseType.Assigned, legacyValidation.LicenseType);
        Assert.True(unsupportedValidation.NoLicenseContextKeySupported);
        Assert.True(validator.GetContextValidation(Group("free")).NoKeyInLicenseContext);
    }
}
