using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Returns entitlement groups to the service that issued them: a floating or borrowed lease to
    /// the licensing server, the ULF to the activation service, and any other group (a seat of the
    /// cloud entitlement licence, whose seat id is the group id) by deactivating its seat. Each
    /// outcome carries the group id as its value.
    /// </summary>
    public class ReturnEntitlementGroupService : IReturnEntitlementGroupService
    {
        internal const string GroupNotFound = "Entitlement group not found.";

        private readonly ILogger<ReturnEntitlementGroupService> m_Logger;
        private readonly IEntitlementResolverProvider m_ResolverProvider;
        private readonly IFloatingLicensingService m_FloatingLicensingService;
        private readonly IGenesisLicensingService m_GenesisLicensingService;

        public ReturnEntitlementGroupService(ILogger<ReturnEntitlementGroupService> logger,
            IEntitlementResolverProvider resolverProvider,
            IFloatingLicensingService floatingLicensingService,
            IGenesisLicensingService genesisLicensingService)
        {
            m_Logger = logger;
            m_ResolverProvider = resolverProvider;
            m_FloatingLicensingService = floatingLicensingService;
            m_GenesisLicensingService = genesisLicensingService;
        }

        public async Task<AggregatedResultsWithCode<string>> ReturnEntitlementGroups(IList<string> entitlementGroupIds)
        {
            var groups = m_ResolverProvider.GetAllEntitlementGroupsDetails().ToList();
            var results = new List<ResultWithCode<string>>();
            var anyReturned = false;

            foreach (var id in entitlementGroupIds)
            {
                // A refused licence file grants nothing and is no seat, so it cannot be returned.
                var group = groups.FirstOrDefault(g => g is not RefusedLicenseFileEntitlementGroup && g.IdentifierEquals(id));
                var result = group == null
                    ? Result.Fail(404, GroupNotFound, id)
                    : await ReturnEntitlementGroup(id, group);
                if (!result.Success)
                {
                    m_Logger.LogWarning("Could not return entitlement group {EntitlementGroupId}: {Error}", id, result.Error);
                }

                anyReturned |= result.Success;
                results.Add(result);
            }

            // The returned groups' files are gone, so the resolver is rebuilt from what is left.
            if (anyReturned)
            {
                var updateResult = m_ResolverProvider.UpdateResolver();
                if (!updateResult.Success)
                {
                    m_Logger.LogError("Could not update licensing resolver. Details: {Error}", updateResult.Error);
                }
            }

            return new AggregatedResultsWithCode<string>(results, "Could not return every entitlement group.");
        }

        private async Task<ResultWithCode<string>> ReturnEntitlementGroup(string id, IEntitlementGroup group)
        {
            var leaseToken = (group as QuabeviaLicenseEntitlementGroup)?.LeaseToken;
            switch (group.LicenseType)
            {
                case LicenseType.Floating:
                {
                    var released = await m_FloatingLicensingService.ReleaseFloatingLease(leaseToken);
                    if (!released.Success)
                        return Result.Fail(502, released.Error, id);
                    File.Delete(group.Path);
                    return Result.Ok(id, 200);
                }
                case LicenseType.Borrow:
                {
                    // The borrow release deletes the lease's file itself.
                    var released = await m_FloatingLicensingService.ReleaseBorrowLease(leaseToken);
                    return released.Success ? Result.Ok(id, 200) : Result.Fail(502, released.Error, id);
                }
                case LicenseType.ULF:
                {
                    var returned = await m_GenesisLicensingService.ReturnUlfLicense();
                    return returned.Success ? Result.Ok(id, returned.Code) : Result.Fail(returned.Code, returned.Error, id);
                }
                default:
                    return await DeactivateSeat(id);
            }
        }

        private async Task<ResultWithCode<string>> DeactivateSeat(string id)
        {
            var response = await m_GenesisLicensingService.UpdateActivations(new ActivationManagementRequest
            {
                Activate = SeatSelection.FromSeats(),
                Deactivate = SeatSelection.FromSeats(id),
            });
            if (!response.Success)
                return Result.Fail(response.Code, response.Error, id);

            var seat = response.Value.Results?.FirstOrDefault(r => r.SeatId == id);
            if (seat == null || !seat.IsSuccessStatusCode)
                return Result.Fail(seat?.StatusCode ?? 500, seat?.Message ?? "The seat was not deactivated.", id);

            // The entitlement licence is downloaded again so it no longer holds the returned seat;
            // 404005 means no activation is left and the file was removed.
            var update = await m_GenesisLicensingService.UpdateEntitlementLicenseFile();
            if (!update.Success && update.Code != 404005)
                m_Logger.LogWarning("Seat {SeatId} deactivated, but the entitlement licence was not updated: {Error}", id, update.Error);
            return Result.Ok(id, seat.StatusCode);
        }
    }
}
