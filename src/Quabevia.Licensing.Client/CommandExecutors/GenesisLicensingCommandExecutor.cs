/*
 * Runs one licensing command chosen from parsed command-line options and turns its outcome into a
 * process exit code. RunAsync rejects the conflicting activate/deactivate pair, asks GetAction for
 * a command name and a deferred command, then runs that command inside an analytics span that
 * records exit code, success and reason. Each command checks CLI credentials where it needs them,
 * calls the licensing service, writes progress and errors to the shared output writer, and returns
 * a Result wrapping an ExitCode. Seat activation and deactivation share ActivationManagement,
 * which follows every seat update with a license file update. Any exception escaping a command is
 * printed and becomes ExitCode.UnknownError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.Genesis.Authentication;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Seat = Quabevia.Licensing.Ipc.Messages.Seat;

namespace Quabevia.Licensing.Client.CommandExecutors
{
    class GenesisLicensingCommandExecutor : IExecutor
    {
        readonly Options m_Options;
        readonly IContextProvider m_ContextProvider;
        readonly IGenesisLicensingService m_GenesisLicensingService;
        readonly IEntitlementResolverProvider m_ResolverProvider;
        readonly IAuthProviderFactory m_AuthProviderFactory;
        readonly System.IO.TextWriter m_Output;

        public GenesisLicensingCommandExecutor(Options options,
            System.IO.TextWriter output,
            IContextProvider contextProvider,
            IGenesisLicensingService genesisLicensingService,
            IEntitlementResolverProvider resolverProvider,
            IAuthProviderFactory authProviderFactory)
        {
            m_Options = options;
            m_Output = output;
            m_ContextProvider = contextProvider;
            m_GenesisLicensingService = genesisLicensingService;
            m_ResolverProvider = resolverProvider;
            m_AuthProviderFactory = authProviderFactory;
        }

        public async Task<ExitCode> RunAsync()
        {
            // This check runs before GetAction because GetAction tests ActivateAll before
            // DeactivateAll and would otherwise quietly run only the activation.
            if (m_Options.ActivateAll && m_Options.DeactivateAll)
            {
                await m_Output.WriteLineAsync("--activate-all and --deactivate-all cannot be used together. Use only one.  Use --help for more information.");
                return ExitCode.InvalidArguments;
            }

            try
            {
                var (commandName, command) = GetAction(m_Options);

                // GetAction returns (null, null) only when none of its flags is set; nothing is
                // printed here, so the caller only sees InvalidArguments.
                if (commandName == null && command == null)
                {
                    return ExitCode.InvalidArguments;
                }

                // The span is disposed when the using block is left, including through the return.
                // If the command throws, the three Set calls are skipped and the catch below
                // reports UnknownError instead.
                using (var commandSpan = LicensingClientAnalytics.ClientCliCommandSpan(commandName))
                {
                    var result = await command();
                    // The span stores the numeric ExitCode value, not its name.
                    commandSpan.SetExitCode((int)result.Value);
                    commandSpan.SetIsSuccess(result.Success);
                    commandSpan.SetReason(result.Error);
                    return result.Value;
                }
            }
            catch (Exception e)
            {
                // Concatenating the exception calls its ToString, so the type, message and stack
                // trace are all printed.
                await m_Output.WriteLineAsync("An unexpected error occured  while running: " + e);
                return ExitCode.UnknownError;
            }
        }

        (string commandName, Func<Task<Result<ExitCode>>> command) GetAction(Options options)
        {
            // Flags are tested in this fixed order and the first one set wins, so --update-license
            // together with --show-seats runs only the update. The lambdas capture options and run
            // only when RunAsync invokes them inside the span. The name comes from nameof, e.g.
            // "UpdateLicense", and labels the span.
            if (options.UpdateLicense)
                return (nameof(options.UpdateLicense), () => UpdateLicense(options.AccessToken, options.Username, options.Password));
            if (options.ActivateAll)
                return (nameof(options.ActivateAll), () => ActivateAllSeats(options.AccessToken, options.Username, options.Password));
            if (options.DeactivateAll)
                return (nameof(options.DeactivateAll), () => DeactivateAllSeats(options.AccessToken, options.Username, options.Password));
            if (options.ShowSeats)
                return (nameof(options.ShowSeats), () => ShowSeats(options.Organization, options.AccessToken, options.Username, options.Password));
            if (options.ActivateUlf)
                return (nameof(options.ActivateUlf), () => ActivateUlf(options.Serial, options.AccessToken, options.Username, options.Password));
            if (options.UpdateUlf)
                return (nameof(options.UpdateUlf), () => UpdateUlf(options.AccessToken, options.Username, options.Password));
            // ReturnUlf takes no credentials and performs no CLI authentication check.
            if (options.ReturnUlf)
                return (nameof(options.ReturnUlf), () => ReturnUlf());
            if (options.GetAccessToken)
                return (nameof(options.GetAccessToken), () => GetAccessToken(options.Username, options.Password));

            return (null, null);
        }

        async Task<Result<ExitCode>> GetAccessToken(string user, string pass)
        {
            // Unlike the other commands, an access token cannot stand in here. Both username and
            // password are required, and a missing one gives InvalidUserInput rather than
            // InvalidCredentials.
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
            {
                await m_Output.WriteLineAsync("Usage: --username and --password must be specified.");
                return Result.Fail("username or password argument not provided.", ExitCode.InvalidUserInput);
            }

            var authProvider = m_AuthProviderFactory.CreateFromLogin(user, pass);
            var result = await authProvider.GetAuthToken();
            if (!result.Success)
            {
                await m_Output.WriteLineAsync("Failed to get access token.");
                await m_Output.WriteLineAsync("Details: " + result.Error);
                return Result.Fail("Failed to get access token.", ExitCode.UnknownError);
            }
            // On success the token is the only line written.
            await m_Output.WriteLineAsync(result.Value.AccessToken);

            return Result.Ok(ExitCode.Success);
        }

        async Task<Result<ExitCode>> UpdateLicense(
            string accessToken,
            string username,
            string password)
        {
            // Only the presence of credentials is checked. The parameterless overload below does
            // the work and receives none of these values.
            if (!ValidateCliAuthentication("update-license", accessToken, username, password))
            {
                return Result.Fail("Cli authentication is invalid", ExitCode.InvalidCredentials);
            }

            return await UpdateLicense();
        }

        /// <summary>
        /// This overload is shared by the update-license command and ActivationManagement, and it
        /// skips the credential check.
        /// </summary>
        async Task<Result<ExitCode>> UpdateLicense()
        {
            await m_Output.WriteLineAsync("Trying to update entitlement license file ...");
            var result = await m_GenesisLicensingService.UpdateEntitlementLicenseFile(false);

            if (result.Success)
            {
                await m_Output.WriteLineAsync("Successfully updated QuabeviaEntitlementLicense.xml!");
                return Result.Ok(ExitCode.Success);
            }

            // A service code of 404005 maps to MachineContextNotRegistered without printing the
            // status. Any other failure prints its code and maps to UpdateLicenseFailed.
            if (result.Code == 404005)
            {
                await m_Output.WriteLineAsync($"{result.Error} (QuabeviaEntitlementLicense.xml)");
                return Result.Fail("Some machine context is not registered", ExitCode.MachineContextNotRegistered);
            }

            await m_Output.WriteLineAsync("Failed to update license file.");
            await m_Output.WriteLineAsync($"Status: {result.Code}");
            await m_Output.WriteLineAsync("Details: " + result.Error);
            return Result.Fail("Failed to update license file.", ExitCode.UpdateLicenseFailed);
        }

        async Task<Result<ExitCode>> ShowSeats(
            string organization,
            string accessToken,
            string username,
            string password)
        {
            if (!ValidateCliAuthentication("show-seats", accessToken, username, password))
            {
                return Result.Fail("Cli authentication is invalid", ExitCode.InvalidCredentials);
            }

            await m_Output.WriteLineAsync("Trying to get all seats ...");

            // orgId is taken straight from the options and may be null when no organization was
            // given.
            var request = new GetSeatsRequest
            {
                orgId = organization
            };
            var result = await m_GenesisLicensingService.GetSeats(request);
            var stringBuilder = new StringBuilder();

            if (result.Success)
            {
                // The resolver is updated before its entitlement group IDs are read. A seat counts
                // as activated on this machine when its SeatId is among these IDs.
                m_ResolverProvider.UpdateResolver(null, null);
                var entitlementGroupsIds = m_ResolverProvider.Resolver.GetAllEntitlementGroupIds();

                // Seats are grouped by OrganizationId. Each list is created with one seat, so
                // orgSeats[0] below always exists, and the organization's name is taken from its
                // first seat.
                var seatsPerOrganization = new Dictionary<string, List<Seat>>();

                foreach (var seat in result.Value.Seats)
                {
                    if (seatsPerOrganization.TryGetValue(seat.OrganizationId, out var organizationSeats))
                    {
                        organizationSeats.Add(seat);
                    }
                    else
                    {
                        seatsPerOrganization.Add(seat.OrganizationId, new List<Seat> { seat });
                    }
                }

                foreach (var orgSeats in seatsPerOrganization.Values)
                {
                    stringBuilder.AppendLine($"{orgSeats[0].OrganizationName} ({orgSeats[0].OrganizationId})");

                    foreach (var seat in orgSeats)
                    {
                        stringBuilder.AppendLine($"\t{seat.SubscriptionName} ({seat.SeatId})");
                        // EndDate is a string parsed with DateTime.Parse under the current
                        // culture, then converted to local time and printed as a short date. A
                        // value that cannot be parsed throws, and RunAsync reports UnknownError.
                        stringBuilder.AppendLine($"\t\tValid until {DateTime.Parse(seat.EndDate).ToLocalTime():d}");
                        // A seat found in the IDs prints "(activated on this machine)"; any other
                        // seat prints "(not activated on this machine)".
                        stringBuilder.AppendLine($"\t\tActivations: {seat.ActivationsLeft} left ({(entitlementGroupsIds.Contains(seat.SeatId) ? string.Empty : "not ")}activated on this machine)");
                    }

                    stringBuilder.AppendLine();
                }
            }
            else
            {
                stringBuilder.AppendLine("An error occured. Details:");
                stringBuilder.AppendLine(result.Error);
            }

            await m_Output.WriteLineAsync(stringBuilder);

            // The seat report or error text has already been written; failure maps to
            // GetSeatsFailed.
            return result.Success ? Result.Ok(ExitCode.Success) : Result.Fail("Could not show seats.", ExitCode.GetSeatsFailed);
        }

        async Task<Result<ExitCode>> ActivateAllSeats(
            string accessToken,
            string username,
            string password)
        {
            if (!ValidateCliAuthentication("activate-all", accessToken, username, password))
            {
                return Result.Fail("Cli authentication is invalid", ExitCode.InvalidCredentials);
            }

            await m_Output.WriteLineAsync("Trying to activate all seats ...");

            // Activation gets AllSeats and deactivation gets null; DeactivateAllSeats passes them
            // the other way round.
            return await ActivationManagement(SeatSelection.AllSeats(), null);
        }

        async Task<Result<ExitCode>> DeactivateAllSeats(
            string accessToken,
            string username,
            string password)
        {
            if (!ValidateCliAuthentication("deactivate-all", accessToken, username, password))
            {
                return Result.Fail("Cli authentication is invalid", ExitCode.InvalidCredentials);
            }

            await m_Output.WriteLineAsync("Trying to deactivate all seats ...");

            return await ActivationManagement(null, SeatSelection.AllSeats());
        }

        /// <summary>
        /// Each caller passes exactly one non-null selection. The request also carries a dump of
        /// the machine context from the context provider.
        /// </summary>
        async Task<Result<ExitCode>> ActivationManagement(SeatSelection activation, SeatSelection deactivation)
        {
            var request = new ActivationManagementRequest
            {
                Activate = activation,
                Deactivate = deactivation,
                Context = m_ContextProvider.Dump()
            };

            var result = await m_GenesisLicensingService.UpdateActivations(request);
            // ?? binds tighter than ?:, so the label is "Activation" only when activation is
            // non-null and its All is true. With the null activation from DeactivateAllSeats it is
            // "Deactivation".
            var actionName = activation?.All ?? false ? "Activation" : "Deactivation";

            var stringBuilder = new StringBuilder();

            if (result.Success)
            {
                stringBuilder.AppendLine($"{actionName} processed successfully.");

                stringBuilder.AppendLine();

                // A successful response with no per-seat results prints "No seat available."
                // instead of an empty list.
                if (result.Value.Results.Any())
                {
                    foreach (var seat in result.Value.Results)
                    {
                        stringBuilder.AppendLine($"Seat ID: {seat.SeatId}");
                        stringBuilder.AppendLine($"Status: [{seat.StatusCode}] {seat.Message}");
                        stringBuilder.AppendLine();
                    }
                }
                else
                {
                    stringBuilder.AppendLine("No seat available.");
                }
            }
            else
            {
                stringBuilder.AppendLine($"An error occured during {actionName}. Details:");
                stringBuilder.AppendLine(result.Error);
            }

            await m_Output.WriteLineAsync(stringBuilder);

            // The license file update runs whether or not the seat update succeeded, and its own
            // messages follow the seat report.
            var updateLicenseResult = await UpdateLicense();

            // A successful seat update gives Success even when the license update failed. On a
            // seat failure the code is SeatsUpdateFailed if the license update succeeded,
            // otherwise the license update's code, e.g. MachineContextNotRegistered.
            return result.Success
            ? Result.Ok(ExitCode.Success)
            : Result.Fail("An error occured.", updateLicenseResult.Value == ExitCode.Success ? ExitCode.SeatsUpdateFailed : updateLicenseResult.Value);
        }

        async Task<Result<ExitCode>> ActivateUlf(string serial, string accessToken, string username, string password)
        {
            if (!ValidateCliAuthentication("activate-ulf", accessToken, username, password))
            {
                return Result.Fail("Cli authentication is invalid", ExitCode.InvalidCredentials);
            }

            // serial may be null or blank; it is passed through unchanged, together with the
            // service's version fallback constant.
            var result = await m_GenesisLicensingService.ActivateUlfLicense(serial, IGenesisLicensingService.QuabeviaVersionFallback, false);

            if (result.Success)
            {
                // serial[..^4] drops the last four characters before "XXXX" is appended, e.g.
                // "ABCD-1234" prints as "ABCD-XXXX". A non-blank serial shorter than four
                // characters throws here and ends as UnknownError. The user shown is username, or
                // accessToken when username is null.
                await m_Output.WriteLineAsync($"Successfully activated ULF license{(string.IsNullOrWhiteSpace(serial) ? string.Empty : $" with serial {serial[..^4]}XXXX")} for user {username ?? accessToken}");
                return Result.Ok(ExitCode.Success);
            }

            await m_Output.WriteLineAsync($"An error occured while trying to activate the ULF license. {result.Error} ({result.Code})");
            return Result.Fail("An error occured while trying to activate the ULF license.", ExitCode.UlfActivationFailed);
        }

        async Task<Result<ExitCode>> UpdateUlf(string accessToken, string username, string password)
        {
            if (!ValidateCliAuthentication("update-ulf", accessToken, username, password))
            {
                return Result.Fail("Cli authentication is invalid", ExitCode.InvalidCredentials);
            }

            // On failure the service's error text and code are printed, and the result maps to
            // UlfUpdateFailed.
            var result = await m_GenesisLicensingService.UpdateUlfLicense(false);

            if (result.Success)
            {
                await m_Output.WriteLineAsync($"Successfully updated ULF license for user {username ?? accessToken}");
                return Result.Ok(ExitCode.Success);
            }

            await m_Output.WriteLineAsync($"An error occured while trying to update the ULF license. {result.Error} ({result.Code})");
            return Result.Fail("An error occured while trying to update the ULF license.", ExitCode.UlfUpdateFailed);
        }

        async Task<Result<ExitCode>> ReturnUlf()
        {
            // No credentials are checked; the outcome maps to Success or UlfReturnFailed.
            var result = await m_GenesisLicensingService.ReturnUlfLicense();

            if (result.Success)
            {
                await m_Output.WriteLineAsync("Successfully returned ULF license.");
                return Result.Ok(ExitCode.Success);
            }

            await m_Output.WriteLineAsync($"An error occured while trying to return the ULF license. {result.Error} ({result.Code})");
            return Result.Fail("An error occured while trying to return the ULF license.", ExitCode.UlfReturnFailed);
        }

        /// <summary>
        /// Passes when a non-empty access token is given, or otherwise when both username and
        /// password are non-empty. Nothing is verified against a server. commandName builds the
        /// usage hint, e.g. "--show-seats", which is written synchronously.
        /// </summary>
        bool ValidateCliAuthentication(string commandName, string accessToken, string username, string password)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    m_Output.WriteLine($"Usage: --{commandName} should be used with --accessToken or --username and --password");
                    return false;
                }
            }

            return true;
        }
    }
}
