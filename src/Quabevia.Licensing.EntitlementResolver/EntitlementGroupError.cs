/*
 * Lists the reasons an entitlement group is rejected: floating-lease checks, parsing and signature
 * failures, date windows, bindings, revocation and duplicates. Each member carries an
 * EnumDescription text.
 */
using Quabevia.Licensing.Infrastructure.Enums;

namespace Quabevia.Licensing.EntitlementResolver {
    public enum EntitlementGroupError {
        [EnumDescription("Unknown")]
        Unknown = 0,
        [EnumDescription("License has empty lease token")]
        FloatingFilterEmptyToken,
        [EnumDescription("Floating licensing is disabled")]
        FloatingFilterLicensingIsOffError,
        [EnumDescription("Floating license is not marked as active")]
        FloatingFilterNotMarkedActive,
        [EnumDescription("Floating lease is expired")]
        FloatingFilterLeaseIsExpired,
        [EnumDescription("Couldn't parse license file")]
        LicenseParsingError,
        [EnumDescription("Entitlement group is expired")]
        LicenseGroupIsExpired,
        [EnumDescription("Entitlement group will be active later")]
        LicenseGroupStartInFuture,
        [EnumDescription("Machine bindings are not valid")]
        LicenseInvalidBindings,
        [EnumDescription("The digital signature in the license is invalid")]
        LicenseParsingSignatureError,
        [EnumDescription("Revoked entitlement group")]
        RevokedEntitlementGroup,
        [EnumDescription("Duplicated entitlement group")]
        DuplicateEntitlementGroup,
        [EnumDescription("Entitlement group offline validity period is expired")]
        LicenseGroupOfflineValidityPeriodIsExpired,
        [EnumDescription("License file is invalid (bad signature or content)")]
        InvalidFile,
        [EnumDescription("License file could not be loaded")]
        Invalid

    }
}
