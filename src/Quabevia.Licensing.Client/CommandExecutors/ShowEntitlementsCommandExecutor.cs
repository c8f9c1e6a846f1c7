/*
 * Refreshes the entitlement resolver from the license files named in the options, then prints each
 * entitlement group's details. The span name records whether all groups or only valid ones were
 * requested. A failed refresh prints its error and returns NoValidEntitlementFound without listing
 * anything. DisplayEntitlements is static and builds the whole text in memory, so it needs no
 * executor instance.
 */
using System.Text;
using System.Xml.Linq;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Infrastructure.Enums;

namespace Quabevia.Licensing.Client.CommandExecutors;

internal class ShowEntitlementsCommandExecutor : IExecutor
{
    private readonly Options m_Options;
    private readonly TextWriter m_Output;
    private readonly IEntitlementResolverProvider m_ResolverProvider;

    public ShowEntitlementsCommandExecutor(Options opts, TextWriter consoleOut, IEntitlementResolverProvider resolverProvider)
    {
        m_Options = opts;
        m_Output = consoleOut;
        m_ResolverProvider = resolverProvider;
    }

    public async Task<ExitCode> RunAsync()
    {
        using var analyticEvent = LicensingClientAnalytics.ClientCliCommandSpan(
            m_Options.ShowAllEntitlements
                ? nameof (m_Options.ShowAllEntitlements)
                : nameof (m_Options.ShowEntitlements));
        var updateResult = m_ResolverProvider.UpdateResolver(licenseFiles: m_Options.LicenseFiles);
        if (!updateResult.Success)
        {
            m_Output.WriteLine($"There was a problem while resolving entitlements: {updateResult.Error}");
            analyticEvent.SetIsSuccess(false);
            return ExitCode.NoValidEntitlementFound;
        }
        // The groups are materialized once with ToList so the filtering and the emptiness check in
        // DisplayEntitlements enumerate the same list.
        var allLicenseInformation = m_ResolverProvider.GetAllEntitlementGroupsDetails().ToList();

        m_Output.Write(DisplayEntitlements(allLicenseInformation, m_Options.ShowAllEntitlements));

        analyticEvent.SetIsSuccess(true);
        return ExitCode.Success;
    }

    /// <summary>
    /// Unless showAllEntitlements is set, groups with any validation error are dropped first, so
    /// "No licenses were found." also appears when every group is invalid. Each remaining group
    /// prints its path, then only the fields that are set, then its status and errors when all are
    /// shown, then its entitlements sorted by identifier, followed by a blank line.
    /// </summary>
    public static string DisplayEntitlements(IList<IEntitlementGroup> allLicenseInformation, bool showAllEntitlements = false)
    {
        if (!showAllEntitlements)
        {
            allLicenseInformation = allLicenseInformation.Where(x => !x.ValidationErrors.Any()).ToList();
        }

        var sb = new StringBuilder();
        if (!allLicenseInformation.Any())
        {
            sb.AppendLine("No licenses were found.");
            return sb.ToString();
        }

        foreach (var license in allLicenseInformation)
        {
            sb.AppendLine($"Path: {license.Path}");
            // The lease token is printed only for a QuabeviaLicenseEntitlementGroup with a
            // non-empty token; other group types skip it.
            if (license is QuabeviaLicenseEntitlementGroup quabeviaLicense && !string.IsNullOrEmpty(quabeviaLicense.LeaseToken))
            {
                sb.AppendLine($"Lease Token: {quabeviaLicense.LeaseToken}");
            }
            if (!string.IsNullOrEmpty(license.ProductName))
            {
                sb.AppendLine($"Product Name: {license.ProductName}");
            }
            if (!string.IsNullOrEmpty(license.ProductType))
            {
                sb.AppendLine($"Product Type: {license.ProductType}");
            }
            if (license.LicenseType.HasValue)
            {
                sb.AppendLine($"License Type: {license.LicenseType}");
            }
            if (license.ValidFrom.HasValue)
            {
                sb.AppendLine($"Start Date: {license.ValidFrom.Value.ToDisplayLocal()}");
            }
            if (license.ValidTo.HasValue)
            {
                sb.AppendLine($"Expiration Date: {license.ValidTo.Value.ToDisplayLocal()}");
            }
            // The subscription end date is printed only when IsAssigned or IsUlf is true, even if
            // another group has the date set.
            if ((license.IsAssigned || license.IsUlf) && license.SubscriptionEndDate.HasValue)
            {
                sb.AppendLine($"Subscription End Date: {license.SubscriptionEndDate.Value.ToDisplayLocal()}");
            }
            if (license.UpdateDate.HasValue)
            {
                sb.AppendLine($"Update Date: {license.UpdateDate.Value.ToDisplayLocal()}");
            }

            if (showAllEntitlements)
            {
                sb.AppendLine($"Status: {license.GetStatus().ToString()}");
                foreach (var error in license.ValidationErrors)
                {
                    sb.AppendLine($"\tvalidation error: {error.GetDescription()}");
                }
            }

            if (!string.IsNullOrEmpty(license.Identifier))
            {
                sb.AppendLine($"EntitlementGroupId: {license.Identifier}");
            }
            // Entitlements are sorted by identifier so the output order does not depend on the
            // order they were read in.
            foreach (var entitlement in license.Entitlements.OrderBy(e => e.Identifier))
            {
                sb.AppendLine($"\t{entitlement.Identifier}");
                if (entitlement.CustomData != null)
                {
                    // The custom XML is parsed again so that ToString gives indented output; each
                    // resulting line is then indented two tabs under its entitlement.
                    foreach (var line in XElement.Parse(entitlement.CustomData.OuterXml).ToString().Split('\n'))
                    {
                        sb.AppendLine($"\t\t{line}");
                    }
                }
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }
}
