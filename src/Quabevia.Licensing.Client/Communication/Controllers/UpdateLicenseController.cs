/*
 * Updates the ULF, Genesis entitlement and floating license files on request, and falls back to
 * all three when the request lists none. Floating is dropped while the orchestrator has floating
 * licensing disabled; if that leaves nothing to update, the reply is 415. Each remaining type
 * becomes a task keyed by its lowercase name. With a single task, the reply reports that type's
 * own code and message. With several tasks, the reply becomes 500 only when the combined result
 * reports failure. The entitlement resolver is then refreshed whatever the outcome, failures are
 * logged, and the reply gains an authorization check.
 */
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform.FileSystem;
using Quabevia.Licensing.Server.Shared;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.Analytics;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    internal class UpdateLicenseController : Controller<UpdateLicenseRequest>
    {
        private readonly ILicensingOrchestrator m_Orchestrator;
        private readonly IPipeContext m_PipeContext;
        private readonly ILogger<UpdateLicenseController> m_Logger;
        private IEntitlementResolverProvider m_EntitlementResolverProvider;
        private IGenesisLicensingService m_GenesisLicensingService;

        public UpdateLicenseController(
            ILogger<UpdateLicenseController> logger,
            IPipeContext pipeContext,
            ILicensingOrchestrator orchestrator,
            IEntitlementResolverProvider entitlementResolverProvider,
            IGenesisLicensingService genesisLicensingService)
        {
            m_EntitlementResolverProvider = entitlementResolverProvider;
            m_GenesisLicensingService = genesisLicensingService;
            m_Logger = logger;
            m_Orchestrator = orchestrator;
            m_PipeContext = pipeContext;
        }

        public override Response HandleRequest(UpdateLicenseRequest request)
        {
            // ToHashSet drops duplicate types, so each type is updated once and ToDictionary below
            // cannot meet a duplicate key.
            var licenseTypes = request.LicenseTypes is { } && request.LicenseTypes.Any()
                ? request.LicenseTypes.ToHashSet()
                : new HashSet<LicenseTypes>
                {
                    LicenseTypes.ULF,
                    LicenseTypes.GenesisEntitlement,
                    LicenseTypes.Floating
                };

            // Remove floating licenses if the feature is disabled.
            if (!m_Orchestrator.IsFloatingLicensingEnabled && licenseTypes.Remove(LicenseTypes.Floating))
            {
                m_Logger.LogDebug("Removed floating license from update request since floating licensing is not enabled");

                // This is reached only when Floating was requested and removed. For example, a
                // request for [Floating] with the feature off leaves an empty set and returns 415,
                // while [ULF, Floating] continues with ULF alone.
                if (!licenseTypes.Any())
                {
                    return new UpdateLicenseResponse
                    {
                        ResponseCode = 415,
                        ResponseStatus = "Unable to update floating licenses because the floating licensing is not enabled"
                    };
                }
            }
            
            // Each task starts while the dictionary is being built, so the updates can overlap.
            // Keys are lowercase enum names, for example GenesisEntitlement becomes
            // "genesisentitlement", and they appear in the status text and logs. Any value outside
            // the three known types gets an already-failed 415 task.
            var tasksPerFileHandlers = licenseTypes
                .ToDictionary(
                    licenseType => licenseType.ToString("G").ToLowerInvariant(),
                    licenseType => licenseType switch
                    {
                        LicenseTypes.Floating => UpdateFloatingLicenseFile(ConvertToProductType(request.ProductType)),
                        LicenseTypes.GenesisEntitlement => UpdateEntitlementLicenseFile(request.ForceUpdateLicense),
                        LicenseTypes.ULF => UpdateUlfLicenseFile(request.ForceUpdateLicense),
                        _ => Task.FromResult(Result.Fail<string>(415, "Unknown license type"))
                    }
                );

            // The reply starts as 200. The branches below overwrite it with a type-specific
            // message or with failure details.
            var response = new UpdateLicenseResponse { ResponseCode = 200, ResponseStatus = "Licenses updated." };

            if (tasksPerFileHandlers.Count == 1) // if only one license file is to be updated, report a finer-grained error message
            {
                var (licenseHandlerType, task) = tasksPerFileHandlers.First();
                // GetResult blocks until the task finishes and rethrows any exception it stored,
                // which would leave HandleRequest at this point.
                var update = task.ConfigureAwait(false).GetAwaiter().GetResult();
                if (update.Success)
                {
                    response.ResponseStatus = licenseHandlerType + " license successfully updated.";
                }
                else
                {
                    // The code comes straight from the task's result, for example 1404 when no ULF
                    // file exists.
                    response.ResponseCode = update.Code;
                    response.ResponseStatus = "Unable to update " + licenseHandlerType + " license: " + update.Error;
                }
            }
            else
            {
                // All tasks are waited on together, and a fault in any of them rethrows here. When
                // AnySuccess reports success, the default 200 and "Licenses updated." stay, and
                // individual failures appear only in the log loop below.
                var anySuccessResult = Task.WhenAll(tasksPerFileHandlers.Values)
                    .ConfigureAwait(false).GetAwaiter().GetResult()
                    .AnySuccess("Unable to update any license file");
                if (!anySuccessResult.Success)
                {
                    response.ResponseCode = 500;
                    response.ResponseStatus = "Unable to update licenses. Errors: " + string.Join(',', anySuccessResult.Errors);
                }
            }


            // The resolver is refreshed even when every update failed. A failure here is logged
            // but does not change the reply code.
            var resolverResult = m_EntitlementResolverProvider.UpdateResolver();


            foreach (var (licenseHandlerType, task) in tasksPerFileHandlers)
            {
                // Reaching this loop means every task finished without throwing, so reading Result
                // does not block or throw.
                if (!task.Result.Success)
                {
                    m_Logger.LogError("{LicenseType} update failed. Details: {Error}", licenseHandlerType, task.Result.Error);
                }
            }

            if (!resolverResult.Success)
            {
                m_Logger.LogError("Unable to update licensing resolver. Details: {Error}", resolverResult.Error);
            }

            return new UpdateLicenseResponse
            {
                ResponseCode = response.ResponseCode, 
                ResponseStatus = response.ResponseStatus, 
                AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList())
            };
        }

        /// <summary>
        /// This method is not async, so an exception from OnClientHandshakeSuccess is thrown while
        /// the dictionary is being built rather than being stored in a task.
        /// </summary>
        private Task<ResultWithCode<string>> UpdateFloatingLicenseFile(ProductType productType)
        {
            return Task.FromResult(m_Orchestrator.OnClientHandshakeSuccess(m_PipeContext, productType)
                .WithValue("Successfully updated floating license")
                .WithCode(200, 500));
        }

        /// <summary>
        /// The request's ForceUpdateLicense flag arrives here as customizeHeader.
        /// </summary>
        private async Task<ResultWithCode<string>> UpdateEntitlementLicenseFile(bool customizeHeader)
        {
            return await m_GenesisLicensingService.UpdateEntitlementLicenseFile(customizeHeader);
        }

        private async Task<ResultWithCode<string>> UpdateUlfLicenseFile(bool customizeHeader)
        {
            // The file check runs before any await. A missing ULF file yields 1404 without calling
            // the service.
            return File.Exists(QuabeviaPaths.UlfLicensePath)
                ? await m_GenesisLicensingService.UpdateUlfLicense(customizeHeader)
                : Result.Fail<string>(1404, "No ULF license found.");
        }
    }
}
