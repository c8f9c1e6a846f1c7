/*
 * Updates the ULF, Genesis entitlement and floating license files like the first version, but
 * reports one sub-status per license type instead of a single combined message. The request is
 * rejected with 400 only when floating is the sole requested type while floating licensing is
 * disabled. In a mixed request, floating is kept and fails with 415 inside its own task. All tasks
 * are awaited together and exceptions are caught, so each type adds a SubStatus, with 1500 for
 * faulted tasks. Apart from the 400 case, the top-level code is 207, after which the resolver is
 * refreshed and an authorization check is attached.
 */
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform.FileSystem;
using Quabevia.Licensing.Server.Shared;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.Analytics;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    internal class UpdateLicenseControllerV2 : Controller<UpdateLicenseRequestV2>
    {
        private readonly ILicensingOrchestrator m_Orchestrator;
        private readonly IPipeContext m_PipeContext;
        private readonly ILogger<UpdateLicenseControllerV2> m_Logger;
        private IEntitlementResolverProvider m_EntitlementResolverProvider;
        private IGenesisLicensingService m_GenesisLicensingService;

        public UpdateLicenseControllerV2(
            ILogger<UpdateLicenseControllerV2> logger,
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

        public override UpdateLicenseResponseV2 HandleRequest(UpdateLicenseRequestV2 request)
        {
            // A null or empty list means all three types, and ToHashSet removes duplicates so each
            // dictionary key is unique.
            var licenseTypes = request.LicenseTypes is { } && request.LicenseTypes.Any()
                ? request.LicenseTypes.ToHashSet()
                : new HashSet<LicenseTypes>
                {
                    LicenseTypes.ULF,
                    LicenseTypes.GenesisEntitlement,
                    LicenseTypes.Floating
                };

            // Bad request if update floating licenses is requested when the floating licensing feature is disabled.
            if (!m_Orchestrator.IsFloatingLicensingEnabled && licenseTypes.Count == 1 && licenseTypes.Single() == LicenseTypes.Floating)
            {
                // Only [Floating] alone gets the 400. For example, [Floating, ULF] with the
                // feature off proceeds, and floating reports 415 in Results.
                return new UpdateLicenseResponseV2
                {
                    ResponseCode = 400,
                    ResponseStatus = "Unable to update floating licenses because the floating licensing is not enabled"
                };
            }

            // The tasks start as the dictionary is built. Floating wraps its exceptions in a
            // faulted task, so they are not thrown from this statement.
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

            // This list is assigned to the reply before it is filled, and the loop below adds to
            // the same instance that is copied into the returned object.
            List<SubStatus> results = new List<SubStatus>();

            // The 207 is fixed whatever the per-type outcomes are, so callers must inspect Results
            // to learn which updates failed.
            var response = new UpdateLicenseResponseV2 { ResponseCode = 207, ResponseStatus = "Licenses updated." };
            response.Results = results;
            
            // Wait for all licenses to be updated, handling any exceptions.
            try
            {
                // WaitAll throws only after every task has finished. Catching the exception lets
                // the loop below report each task separately instead of abandoning the request.
                Task.WaitAll(tasksPerFileHandlers.Values.ToArray());
            }
            catch (Exception e)
            {
                m_Logger.LogError("Update failed. Details: {Error}", e.Message);
            }

            // Add the results of each update.
            foreach (var (licenseHandlerType, task) in tasksPerFileHandlers)
            {
                // A faulted task's Result would throw, so it is reported with code 1500 and its
                // exception message instead.
                if (task.IsFaulted) // Internal Error
                {
                    m_Logger.LogError("An exception occured while performing update for {LicenseType} license. {Message}", licenseHandlerType, task.Exception?.Message);
                    results.Add(new SubStatus { StatusCode = 1500, Message = $"An exception occured while performing update for {licenseHandlerType} license. {task.Exception?.Message}" , Id = licenseHandlerType});
                }
                else 
                {
                    if (!task.Result.Success)
                    {
                        m_Logger.LogError("{LicenseType} update failed. Details: {Error}", licenseHandlerType, task.Result.Error);
                    }
                    // Successful updates are listed too. Message takes the result's Error, not its
                    // Value, so success text such as the floating confirmation is not passed on.
                    results.Add(new SubStatus { StatusCode = task.Result.Code, Message = task.Result.Error, Id = licenseHandlerType });
                }
            }
            
            // Update the licensing resolver.
            var resolverResult = m_EntitlementResolverProvider.UpdateResolver();

            // A resolver failure is logged only; the 207 and the per-type results are returned
            // unchanged.
            if (!resolverResult.Success)
            {
                m_Logger.LogError("Unable to update licensing resolver. Details: {Error}", resolverResult.Error);
            }

            // The returned object copies the code, status and results and adds the authorization
            // check read from the refreshed resolver.
            return new UpdateLicenseResponseV2
            {
                ResponseCode = response.ResponseCode, 
                ResponseStatus = response.ResponseStatus, 
                AuthorizationCheck = MessageAuthorizationCheck(request, m_EntitlementResolverProvider?.Resolver?.GetPath()?.ToList()),
                Results = response.Results
            };
        }

        private Task<ResultWithCode<string>> UpdateFloatingLicenseFile(ProductType productType)
        {
            // This second check covers mixed requests in which floating passed the 400 guard while
            // the feature is disabled, returning 415 for that type alone.
            if (!m_Orchestrator.IsFloatingLicensingEnabled)
            {
                return Task.FromResult(Result.Fail<string>(415, "Unable to update floating licenses because the floating licensing is not enabled"));
            }

            try
            {
                return Task.FromResult(m_Orchestrator.OnClientHandshakeSuccess(m_PipeContext, productType)
                    .WithValue("Successfully updated floating license")
                    .WithCode(200, 500));
            }
            catch (Exception e)
            {
                // Because this method is not async, an exception is turned into a faulted task
                // here. That makes it show up as IsFaulted and a 1500 sub-status instead of
                // escaping during dictionary construction.
                return Task.FromException<ResultWithCode<string>>(e);
            }

        }

        private async Task<ResultWithCode<string>> UpdateEntitlementLicenseFile(bool customizeHeader)
        {
            return await m_GenesisLicensingService.UpdateEntitlementLicenseFile(customizeHeader);
        }

        private async Task<ResultWithCode<string>> UpdateUlfLicenseFile(bool customizeHeader)
        {
            // A missing ULF file gives a 1404 sub-status without calling the service. Otherwise
            // the ForceUpdateLicense flag is passed on as customizeHeader.
            return File.Exists(QuabeviaPaths.UlfLicensePath)
                ? await m_GenesisLicensingService.UpdateUlfLicense(customizeHeader)
                : Result.Fail<string>(1404, "No ULF license found.");
        }
    }
}
