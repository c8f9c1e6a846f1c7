/*
 * Runs one licensing command-line action against a floating licensing server and turns its outcome
 * into an exit code. RunAsync first initializes the floating licensing service and then the
 * replication service, and stops with a dedicated exit code if either fails. Only after that does
 * GetAction pick one action from the parsed options, in a fixed order of precedence. The chosen
 * action runs inside an analytics span named after it, and the span records the action's exit
 * code, success flag and error reason. The acquire and borrow flows also replicate license files
 * for the requested product type and refresh the entitlement resolver before reporting on the
 * local license files.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.Replication;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.Client.CommandExecutors
{
    /// <summary>
    /// Every action writes progress and errors to the injected writer and returns a Result wrapping
    /// an ExitCode. RunAsync unwraps that value as the process outcome.
    /// </summary>
    class LicensingCommandExecutor : IExecutor
    {
        /// <summary>
        /// Parsed command-line options, read by GetAction to choose exactly one action.
        /// </summary>
        private readonly Options m_Options;
        /// <summary>
        /// Destination for all user-facing messages, including raw response bodies from the server.
        /// </summary>
        private readonly System.IO.TextWriter m_Output;
        /// <summary>
        /// Only the host of the base URL is used here, to name the server in progress messages.
        /// </summary>
        private readonly LicensingServiceConfiguration m_LicensingConfig;
        private readonly IFloatingLicensingService m_FloatingLicensingService;
        private readonly IReplicationService m_ReplicationService;
        /// <summary>
        /// Refreshed after replication so its entitlement groups reflect the newly downloaded
        /// files; acquire and borrow then query those groups.
        /// </summary>
        private readonly IEntitlementResolverProvider m_ResolverProvider;

        public LicensingCommandExecutor(
            Options opts,
            System.IO.TextWriter consoleOut,
            LicensingServiceConfiguration licensingConfig,
            IFloatingLicensingService floatingLicensingService,
            IReplicationService replicationService,
            IEntitlementResolverProvider resolverProvider)
        {
            m_Options = opts;
            m_Output = consoleOut;
            m_LicensingConfig = licensingConfig;
            m_FloatingLicensingService = floatingLicensingService;
            m_ReplicationService = replicationService;
            m_ResolverProvider = resolverProvider;
        }

        /// <summary>
        /// Both services must initialize successfully before any action is chosen, so an invalid
        /// argument combination is only detected once initialization has already succeeded.
        /// </summary>
        public async Task<ExitCode> RunAsync()
        {
            if (!m_FloatingLicensingService.TryInitialize(out var floatingInitializationError))
            {
                // The initialization error text is printed as returned by the service, with no
                // extra prefix.
                await m_Output.WriteLineAsync(floatingInitializationError);
                return ExitCode.FloatingServiceInitializationFailed;
            }

            if (!m_ReplicationService.TryInitialize(out var replicationInitializationError))
            {
                await m_Output.WriteLineAsync(replicationInitializationError);
                return ExitCode.ReplicationServiceInitializationFailed;
            }

            var (actionName, actionTask) = GetAction(m_Options);
            // Both values are null only when no option matched, and in that case no analytics span
            // is opened.
            if (actionName == null && actionTask == null)
            {
                return ExitCode.InvalidArguments;
            }

            // The using declaration disposes the span when RunAsync returns, after the exit code,
            // success flag and reason have been set on it.
            using var analytics = LicensingClientAnalytics.ClientCliCommandSpan(actionName);
            var result = await actionTask();
            // ExitCode is stored in the span as its underlying integer value.
            analytics.SetExitCode((int)result.Value);
            analytics.SetIsSuccess(result.Success);
            analytics.SetReason(result.Error);
            return result.Value;
        }

        (string, Func<Task<Result<ExitCode>>>) GetAction(Options options)
        {
            // The first matching option wins. For example, if both AcquireLicense and RenewLease
            // are set, only the acquire flow runs. Each action is wrapped in a lambda so no work
            // starts until RunAsync awaits it inside the span.
            if (options.AcquireLicense)
            {
                return (nameof(options.AcquireLicense), () => AcquireLicense(options.ProductType));
            }

            if (options.BorrowLicense.HasValue)
            {
                // BorrowLicense is nullable; HasValue is checked first, so reading Value inside
                // the lambda cannot fail.
                return (nameof(options.BorrowLicense), () => BorrowLicense(options.BorrowLicense.Value, options.ProductType));
            }

            if (options.RenewLease != null)
            {
                return (nameof(options.RenewLease), () => RenewLease(options.RenewLease));
            }

            if (options.ReturnLease != null)
            {
                return (nameof(options.ReturnLease), () => ReturnLease(options.ReturnLease));
            }

            if (options.ReturnBorrow != null)
            {
                return (nameof(options.ReturnBorrow), () => ReturnBorrow(options.ReturnBorrow));
            }

            if (options.ShowRemoteEntitlements)
            {
                return (nameof(options.ShowRemoteEntitlements), () => ShowRemoteEntitlements(options.AccessToken));
            }

            // For sessions, the analytics name comes from the method name, not from the option
            // name.
            if (options.ActivateSession)
            {
                return (nameof(ActivateLicenseSession), () => ActivateLicenseSession(options.AccessToken, options.Organization));
            }

            if (options.DestroySession)
            {
                return (nameof(DestroyLicenseSession), () => DestroyLicenseSession(options.AccessToken, options.SessionId));
            }

            return (null, null);
        }

        /// <summary>
        /// The access token must be applied to the HTTP client before the entitlements request. The
        /// response body is copied to the output unchanged and without a trailing newline.
        /// </summary>
        async Task<Result<ExitCode>> ShowRemoteEntitlements(string accessToken)
        {
            if (!m_FloatingLicensingService.SetupHttpClientAccessToken(accessToken).Success)
            {
                await m_Output.WriteLineAsync("Could not set access token.");
                return Result.Fail("Could not set access token.", ExitCode.AccessTokenInitializationFailed);
            }
            var result = await m_FloatingLicensingService.GetEntitlements().ConfigureAwait(false);
            if (!result.Success)
            {
                await m_Output.WriteLineAsync("Could not get entitlements.");
                return Result.Fail("Could not get entitlements.", ExitCode.GetEntitlementsFailed);
            }

            // Disposing the reader at method end also disposes the response stream it wraps.
            using var sr = new System.IO.StreamReader(result.Value);
            var rawEntitlements = await sr.ReadToEndAsync();
            await m_Output.WriteAsync(rawEntitlements).ConfigureAwait(false);

            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// Runs the acquire flow in order: lease the license, replicate files, refresh the
        /// resolver, then print the matching license. If refreshing the resolver fails, a warning
        /// is printed and the method still returns Success, because the lease and download already
        /// succeeded.
        /// </summary>
        private async Task<Result<ExitCode>> AcquireLicense(string productTypeStr)
        {
            await m_Output.WriteLineAsync(
                "Trying to acquire floating license from: " + m_LicensingConfig.LicensingServiceBaseUrl.Host + " ...");
            var leaseResult =
                await m_FloatingLicensingService.AcquireFloatingLease(Server.Shared.ProductType.Invalid);
            if (!leaseResult.Success)
            {
                await m_Output.WriteLineAsync("Could not acquire floating lease.");
                return Result.Fail("Could not acquire floating lease.", ExitCode.AcquireLicenseFailed);
            }

            var lease = leaseResult.Value;
            // The :O format prints a round-trip ISO 8601 timestamp; the lease expiration is shown
            // here as the next renewal time.
            await m_Output.WriteLineAsync(
                $"License lease state: \"{lease.State}\" with token: \"{lease.LeaseToken}\", " +
                $"next renewal time: \"{lease.ExpirationTime:O}\" (in local time: \"{lease.ExpirationTime.ToLocalTime():O}\")");

            // ConvertToProductType turns a missing or unrecognized product string into Invalid
            // instead of failing, so replication still runs.
            if (!await m_ReplicationService.Replicate(ConvertToProductType(productTypeStr)))
            {
                await m_Output.WriteLineAsync("Could not download floating license. Please try '--syncEntitlements' later, or contact your administrator if the problem persists.");
                return Result.Fail("Could not download floating license.", ExitCode.SyncEntitlementsFailed);
            }

            var resolverResult = m_ResolverProvider.UpdateResolver();
            if (!resolverResult.Success)
            {
                await m_Output.WriteLineAsync("WARNING: There was a problem while resolving entitlements: " +
                                              resolverResult.Error);
                return Result.Ok(ExitCode.Success);
            }

            // Finds the entitlement group whose lease token matches the lease just acquired. First
            // throws InvalidOperationException if no group carries that token.
            var currentLicenseGroups = m_ResolverProvider.GetAllEntitlementGroupsDetails();
            var floatingLicense = currentLicenseGroups.OfType<EntitlementResolver.License.QuabeviaLicenseEntitlementGroup>()
                .First(license => license.LeaseToken == lease.LeaseToken);
            await m_Output.WriteLineAsync($"License ({floatingLicense.ProductName}) expires at " +
                                          $"\"{floatingLicense.ValidTo:O}\" (in local time: \"{floatingLicense.ValidTo.Value.ToLocalTime():O}\")");
            await m_Output.WriteLineAsync(
                "IMPORTANT UPDATE: License file is downloaded automatically as a part of this flow. --syncEntitlements is not required anymore.");
            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// Validates the day count, asks the server whether borrowing is supported, acquires a
        /// borrow lease and replicates it. After refreshing the resolver, it deletes the files of
        /// every license the resolver still reports as Floating.
        /// </summary>
        async Task<Result<ExitCode>> BorrowLicense(int days, string productTypeStr)
        {
            // Non-positive counts such as 0 or -3 are rejected before any request reaches the
            // server.
            if (days <= 0)
            {
                await m_Output.WriteLineAsync(
                    "Usage: please specify a positive value for the number of days");
                return Result.Fail("Number of days is <= 0", ExitCode.InvalidArguments);
            }

            await m_Output.WriteLineAsync("Verifying if license borrow is supported by " + m_LicensingConfig.LicensingServiceBaseUrl.Host + " ...");
            var operationResult = await m_FloatingLicensingService.IsBorrowSupported();
            if (!operationResult.Success)
            {
                await m_Output.WriteLineAsync(operationResult.Error);
                await m_Output.WriteLineAsync("Please contact your administrator for more details.");
                var licenseBorrowExitCode = ExitCode.UnknownError;
                // Maps exact server error strings to specific exit codes. Any other text,
                // including a change in wording or casing, falls through to UnknownError.
                switch (operationResult.Error)
                {
                    case "License borrow is not allowed.":
                        licenseBorrowExitCode = ExitCode.LicenseBorrowNotAllowed;
                        break;
                    case "License borrow is not supported.":
                        licenseBorrowExitCode = ExitCode.LicenseBorrowNotSupported;
                        break;
                }
                return Result.Fail(operationResult.Error, licenseBorrowExitCode);
            }

            await m_Output.WriteLineAsync("Trying to borrow license from " + m_LicensingConfig.LicensingServiceBaseUrl.Host + " ...");
            var leaseResult = await m_FloatingLicensingService.AcquireBorrowLease(days, Server.Shared.ProductType.Invalid);
            if (!leaseResult.Success)
            {
                await m_Output.WriteLineAsync("License borrow failed.");
                await m_Output.WriteLineAsync("Details: " + leaseResult.Error);
                return Result.Fail("License borrow failed.", ExitCode.LicenseBorrowFailed);
            }

            var lease = leaseResult.Value;
            await m_Output.WriteLineAsync(
                $"License lease state \"{lease.State}\" with token \"{lease.LeaseToken}\" expires at \"{lease.ExpirationTime:O}\" (in local time \"{lease.ExpirationTime.ToLocalTime():O}\")");

            // As in the acquire flow, replication uses the product type parsed from the option
            // string.
            if (!await m_ReplicationService.Replicate(ConvertToProductType(productTypeStr)))
            {
                await m_Output.WriteLineAsync("Could not download borrowed license. Please try '--syncEntitlements' later, or contact your administrator if the problem persists.");
                return Result.Fail("Could not download borrowed license.", ExitCode.SyncEntitlementsFailed);
            }

            // On this warning path the method returns Success and deletes no floating license
            // files.
            var resolverResult = m_ResolverProvider.UpdateResolver();
            if (!resolverResult.Success)
            {
                await m_Output.WriteLineAsync("WARNING: Failed to check for leftover floating license files. There was a problem while resolving entitlements: " +
                                              resolverResult.Error);
                return Result.Ok(ExitCode.Success);
            }

            // This query is evaluated lazily and runs once when the foreach enumerates it.
            var floatingLicensePaths = m_ResolverProvider.GetAllEntitlementGroupsDetails().OfType<EntitlementResolver.License.QuabeviaLicenseEntitlementGroup>()
                .Where(license => license.LicenseType == EntitlementResolver.License.Xml.Schema.LicenseType.Floating)
                .Select(license => license.Path);

            foreach (var filePath in floatingLicensePaths)
            {
                // Each deletion is attempted on its own. A failure prints a warning and moves on
                // to the next path without changing the exit code.
                try
                {
                    System.IO.File.Delete(filePath);
                }
                catch (Exception e)
                {
                    await m_Output.WriteLineAsync("WARNING: Failed to remove license file: " + filePath);
                    await m_Output.WriteLineAsync("Exception: " + e.Message);
                }
            }

            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// The organization is checked before the access token, so a missing organization exits
        /// with OrgIdMissing without touching the HTTP client. The session id is generated locally
        /// and sent to the server as a string. It is printed after the server's raw response so it
        /// can later be passed to the destroy-session command.
        /// </summary>
        async Task<Result<ExitCode>> ActivateLicenseSession(string accessToken, string orgId)
        {
            // Whitespace-only values count as missing, as do null and empty ones.
            if (string.IsNullOrWhiteSpace(orgId))
            {
                await m_Output.WriteLineAsync(
                    "Usage: missing organization argument");
                return Result.Fail("missing organization argument", ExitCode.OrgIdMissing);
            }

            if (!m_FloatingLicensingService.SetupHttpClientAccessToken(accessToken).Success)
            {
                await m_Output.WriteLineAsync("Could not set access token.");
                return Result.Fail("Could not set access token.", ExitCode.AccessTokenInitializationFailed);
            }

            await m_Output.WriteLineAsync("Activating licensing session for org " + orgId);

            var sessionId = m_FloatingLicensingService.GenerateSessionId();
            var result = await m_FloatingLicensingService.ActivateLicenseSession(orgId, sessionId.ToString()).ConfigureAwait(false);
            if (!result.Success)
            {
                await m_Output.WriteLineAsync("Could not activate license session.");
                return Result.Fail("Could not activate license session.", ExitCode.ActivateSessionFailed);
            }

            using var sr = new System.IO.StreamReader(result.Value);
            var rawActivation = await sr.ReadToEndAsync();
            // The activation response is printed verbatim, followed by a newline.
            await m_Output.WriteLineAsync(rawActivation).ConfigureAwait(false);
            await m_Output.WriteLineAsync("Session id: " + sessionId);

            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// Checks that a session id was given, applies the access token, then asks the server to
        /// destroy that session. A whitespace-only id is treated as missing and exits with
        /// InvalidArguments.
        /// </summary>
        async Task<Result<ExitCode>> DestroyLicenseSession(string accessToken, string sessionId)
        {
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                await m_Output.WriteLineAsync(
                    "Usage: missing sessionId argument.");
                return Result.Fail("missing sessionId argument", ExitCode.InvalidArguments);
            }

            if (!m_FloatingLicensingService.SetupHttpClientAccessToken(accessToken).Success)
            {
                await m_Output.WriteLineAsync("Could not set access token.");
                return Result.Fail("Could not set access token.", ExitCode.AccessTokenInitializationFailed);
            }

            await m_Output.WriteLineAsync("Destroying license session " + sessionId + ".");
            var operationResult = await m_FloatingLicensingService.DestroyLicenseSession(sessionId).ConfigureAwait(false);
            if (!operationResult.Success)
            {
                // The server's own error text is shown to the user, while the Result carries a
                // fixed message for analytics.
                await m_Output.WriteLineAsync(operationResult.Error);
                return Result.Fail("Could not destroy license session.", ExitCode.DestroySessionFailed);
            }

            await m_Output.WriteLineAsync("Session " + sessionId + " successfully destroyed.");

            return Result.Ok(ExitCode.Success);
        }


        /// <summary>
        /// Only renews the lease on the server and prints its new state and expiry; no files are
        /// replicated or removed.
        /// </summary>
        async Task<Result<ExitCode>> RenewLease(string leaseToken)
        {
            await m_Output.WriteLineAsync(
                $"Trying to renew floating license lease ({leaseToken}) from: {m_LicensingConfig.LicensingServiceBaseUrl.Host} ...");
            var leaseResult =
                await m_FloatingLicensingService.RenewFloatingLease(leaseToken);
            if (!leaseResult.Success)
            {
                await m_Output.WriteLineAsync("Could not renew floating lease.");
                return Result.Fail("Could not renew floating lease.", ExitCode.RenewLeaseFailed);
            }

            var lease = leaseResult.Value;
            await m_Output.WriteLineAsync(
                $"License lease state: \"{lease.State}\" with token: \"{lease.LeaseToken}\" " +
                $"expires at: \"{lease.ExpirationTime:O}\" (in local time: \"{lease.ExpirationTime.ToLocalTime():O}\")");
            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// The local license file is deleted only after the server accepts the release. If the
        /// deletion fails, the method prints a warning, still reports success and returns Success.
        /// </summary>
        async Task<Result<ExitCode>> ReturnLease(string leaseToken)
        {
            await m_Output.WriteLineAsync(
                $"Trying to return floating license lease ({leaseToken}) to: {m_LicensingConfig.LicensingServiceBaseUrl.Host} ...");
            var operationResult = await m_FloatingLicensingService.ReleaseFloatingLease(leaseToken);
            if (!operationResult.Success)
            {
                await m_Output.WriteLineAsync("Could not return floating lease.");
                return Result.Fail("Could not return floating lease.", ExitCode.ReturnLeaseFailed);
            }

            // The file location is derived from the lease token alone, so it matches the file
            // written for that lease.
            var filePath = LicensingClientPaths.BuildFloatingLicenseFilePath(leaseToken);
            try
            {
                System.IO.File.Delete(filePath);
            }
            catch (Exception e)
            {
                await m_Output.WriteLineAsync("Failed to remove license file: " + filePath);
                await m_Output.WriteLineAsync("Exception: " + e.Message);
            }

            await m_Output.WriteLineAsync("License lease returned successfully");
            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// Releases a borrow lease on the server only; no local license file is removed here.
        /// Failure reuses the ReturnLeaseFailed exit code, the same one used by the floating-lease
        /// return.
        /// </summary>
        async Task<Result<ExitCode>> ReturnBorrow(string leaseToken)
        {
            await m_Output.WriteLineAsync(
                $"Trying to return borrow license lease ({leaseToken}) to: {m_LicensingConfig.LicensingServiceBaseUrl.Host} ...");
            var operationResult = await m_FloatingLicensingService.ReleaseBorrowLease(leaseToken);
            if (!operationResult.Success)
            {
                // The server's error text is shown, while the Result carries a fixed message.
                await m_Output.WriteLineAsync(operationResult.Error);
                return Result.Fail("Failed to return borrow license.", ExitCode.ReturnLeaseFailed);
            }

            await m_Output.WriteLineAsync("License lease returned successfully");
            return Result.Ok(ExitCode.Success);
        }

        /// <summary>
        /// Null or empty input gives Invalid, and so does a name that Enum.TryParse cannot match.
        /// This TryParse overload is case-sensitive, so "invalid" fails unless an exactly matching
        /// member exists. It also accepts numeric strings, so "7" parses even if 7 is not a defined
        /// member.
        /// </summary>
        private ProductType ConvertToProductType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return ProductType.Invalid;
            }

            if (!Enum.TryParse<ProductType>(value, out var productType))
            {
                return ProductType.Invalid;
            }

            return productType;
        }
    }
}
