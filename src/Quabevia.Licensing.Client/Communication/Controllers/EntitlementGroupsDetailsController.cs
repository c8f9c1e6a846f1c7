/*
 * Turns each group of the provider's details list into a DTO and returns the list with code 200;
 * nothing in the request is used. ToIpcDto copies the group's product, identifiers, licence type,
 * path, dates and status, works out IsManual, and maps each validation error to its description
 * and enum name.
 */
using System;
using System.Linq;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Infrastructure.Enums;
using Quabevia.Licensing.Ipc.Messages;
using static Quabevia.Licensing.Ipc.Messages.EntitlementGroupsDetailsResponse;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    /// <summary>
    /// Reports every entitlement group the resolver holds, valid or not, with its status and
    /// validation errors (what --showAllEntitlements prints). Dates are round-trip UTC text.
    /// </summary>
    class EntitlementGroupsDetailsController : Controller<EntitlementGroupsDetailsRequest>
    {
        private readonly IEntitlementResolverProvider m_ResolverProvider;

        public EntitlementGroupsDetailsController(IEntitlementResolverProvider resolverProvider)
        {
            m_ResolverProvider = resolverProvider;
        }

        public override Response HandleRequest(EntitlementGroupsDetailsRequest request)
        {
            // The details include refused groups as well as the resolver's own groups, so this
            // list can be longer than the resolver's groups.
            return new EntitlementGroupsDetailsResponse
            {
                ResponseCode = 200,
                ResponseStatus = "Success",
                EntitlementGroupsDetails = m_ResolverProvider.GetAllEntitlementGroupsDetails().Select(ToIpcDto).ToList(),
            };
        }

        /// <summary>
        /// IsManual can be true only for a QuabeviaLicenseEntitlementGroup with a null or empty
        /// LeaseToken; a group of any other type is never manual. A null LicenseType gives null
        /// text.
        /// </summary>
        static EntitlementGroupDetailIpcDto ToIpcDto(IEntitlementGroup group) => new EntitlementGroupDetailIpcDto
        {
            ProductName = group.ProductName,
            ProductType = group.ProductType,
            EntitlementGroupId = group.Identifier,
            EntitlementGroupIdHash = group.IdentifierHash,
            LicenseType = group.LicenseType?.ToString(),
            LicenseFilePath = group.Path,
            // A licence file the client did not write itself: neither a lease file, nor the
            // entitlement licence it downloads, nor the ULF.
            IsManual = group is QuabeviaLicenseEntitlementGroup license && string.IsNullOrEmpty(license.LeaseToken)
                && license.Path != LicensingClientPaths.QuabeviaEntitlementLicenseFilePath,
            StartDate = ToText(group.ValidFrom),
            ExpirationDate = ToText(group.ValidTo),
            SubscriptionEndDate = ToText(group.SubscriptionEndDate),
            UpdateDate = ToText(group.UpdateDate),
            Status = group.GetStatus().ToString(),
            ValidationErrors = group.ValidationErrors.Select(error => new EntitlementGroupDetailIpcDto.ValidationErrorIpcDto
            {
                Message = error.GetDescription(),
                Code = error.ToString(),
            }).ToList(),
        };

        /// <summary>
        /// The "O" pattern keeps all seven fraction digits and the kind marker (Z for a UTC value,
        /// no marker for Unspecified), so the text parses back to the same value; null stays null.
        /// </summary>
        static string ToText(DateTime? date) => date?.ToString("O");
    }
}
