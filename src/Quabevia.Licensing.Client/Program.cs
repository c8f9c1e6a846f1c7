/*
 * Runs the licensing client from the command line. Main parses the arguments into Options, builds
 * the dependency-injection container, and sets proxy credentials for HTTP calls. It then resolves
 * Program and awaits RunAsync, which wraps the configured IExecutor in analytics reporting and
 * returns its exit code. Options holds every switch, and its Execute* properties group those
 * switches into kinds of command. Exceptions that escape setup are printed, logged and mapped to
 * exit codes, and the service provider is disposed asynchronously whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.ProxyHelper;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Reflection;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.Licensing;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Quabevia.Licensing.Client
{
    class MainProgram
    {
        internal static async Task<int> Main(string[] args)
        {
            // Starts as a no-op logger so the catch blocks can call it even when parsing or
            // container construction fails before a real logger exists. Such early failures reach
            // only the console.
            ILogger<Program> logger = NullLogger<Program>.Instance;
            try
            {
                var res = Parser.Default.ParseArguments<Options>(args);

                // The parser reports help and version requests as errors. The run counts as a
                // success only when every error is one of those two kinds.
                if (res is NotParsed<Options> notParsed)
                {
                    // Any other error kind, such as an unknown option, prints the raw arguments
                    // with the errors and returns ParsingError.
                    if (!notParsed.Errors.All(err => err is VersionRequestedError or HelpRequestedError))
                    {
                        Console.WriteLine($"One or more errors occurred while parsing the command line arguments ({string.Join(" ", args)}): {string.Join(", ", notParsed.Errors)}");
                        return (int)ExitCode.ParsingError;
                    }
                    return (int)ExitCode.Success; // CommandLine.Parser will print help/version info
                }

                // The fallthrough to UnknownError below is reached only if the parse result is
                // neither Parsed nor NotParsed.
                if (res is Parsed<Options> parsed)
                {
                    var options = parsed.Value;

                    // Console output is the writer handed to the container, so command output goes
                    // to standard out.
                    var presentation = Console.Out;

                    var services = new ServiceCollection();

                    DependencyInjection.ConfigureServices(services, options, presentation);

                    var serviceProvider = services.BuildServiceProviderSafely();

                    try
                    {
                        // Make sure .NET Http:Client calls use proxy credentials
                        // We cannot set the generic ICredentials property because
                        // proper NTLM authentication requires a credential cache
                        DependencyInjection.SetHttpClientDefaultProxyCredentials(serviceProvider);

                        // Resolving Program runs its constructor, which already logs the
                        // environment, client version and OS before anything executes.
                        var program = serviceProvider.GetRequiredService<Program>();
                        // The container's logger replaces the no-op one from here on, so later
                        // exceptions are logged through it. If none is registered, the no-op
                        // logger stays.
                        logger = serviceProvider.GetService<ILogger<Program>>() ?? logger;

                        LogCommandLineArgs(logger, args);

                        // The ExitCode enum value from RunAsync becomes the process exit code.
                        return (int)await program.RunAsync();
                    }
                    finally
                    {
                        // Disposal is awaited inside the finally, so it completes before the exit
                        // code returns to the caller. The null check skips disposal when no
                        // provider exists.
                        if (serviceProvider is not null)
                        {
                            await serviceProvider.DisposeAsync();
                        }
                    }
                }

                return (int)ExitCode.UnknownError;
            }
            catch (ContextProviderException ex)
            {
                Console.WriteLine(ex.Message);
                logger.LogError(ex, "Exception caught while creating context provider");
                return (int)ExitCode.ContextInitializationFailed;
            }
            catch (Exception ex)
            {
                // Concatenating the exception prints its full text, including the type and stack
                // trace, to the console.
                Console.WriteLine("An unexpected error has occured: " + ex);
                logger.LogError(ex, "An unexpected error has occured");
                return (int)ExitCode.UnknownError;
            }
        }

        /// <summary>
        /// Aggregate tests the text built so far, not the previous argument, so any argument that
        /// directly follows "--password" or "--accessToken" is written as ******. For example,
        /// ["--username","u","--password","p"] builds " --username u --password ******", which is
        /// logged as "Command line arguments:  --username u --password ******".
        /// </summary>
        private static void LogCommandLineArgs(ILogger<Program> logger, string[] args)
        {
            var buildLogString = args.Aggregate(string.Empty, (log, arg) => log.EndsWith("--password") || log.EndsWith("--accessToken") ? $"{log} ******" : $"{log} {arg}",
                result => $"Command line arguments: {result}");
            logger.LogInformation(buildLogString);
        }
    }

    /// <summary>
    /// CommandLineParser binds these properties from their Option attributes by long name, with 'c'
    /// and 'p' also available as short names. Options marked Hidden are left out of the generated
    /// help text.
    /// </summary>
    public class Options
    {
        [Option("debug", Default = false, HelpText = "Enable debug logging (in file and console)")]
        public bool DebugMode { get; set; }

        [Option("disable-file-watcher", Default = false, HelpText = "Disable license and config files reload on change event")]
        public bool DisableFileWatcher { get; set; }

        [Option("showContext", Default = false, HelpText = "Display all context values used to describe the identity of the current user (and exit).")]
        public bool ShowContext { get; set; }

        [Option("showEntitlements", Default = false, HelpText = "List all entitlements granted to the current user and their properties (and exit).")]
        public bool ShowEntitlements { get; set; }

        [Option("showAllEntitlements", Default = false, HelpText = "List all entitlements known on this machine and their properties, regardless of whether they are granted to the current user (and exit).")]
        public bool ShowAllEntitlements { get; set; }

        /// <summary>
        /// "--license" binds to a sequence, so several license file values can be given.
        /// </summary>
        [Option("license")]
        public IEnumerable<string> LicenseFiles { get; set; }

        [Option("syncEntitlements", Default = false, HelpText = "Perform entitlement replication from server (and exit).")]
        public bool SyncEntitlements { get; set; }

        string m_NamedPipe;

        [Option("namedPipe", HelpText = "Listen for entitlement requests on the given named pipe.")]
        public string NamedPipe
        {
            // When "--namedPipe" is not given, the first read stores
            // MultiClientPipeServer.DefaultPipeName in the backing field. Later reads return that
            // same value.
            get => m_NamedPipe ?? (m_NamedPipe = MultiClientPipeServer.DefaultPipeName);
            init => m_NamedPipe = value;
        }

        [Option("get-access-token", Default = false, Hidden = true, HelpText = "Get access token from Genesis. Must be used with --username, --password, and --cloudEnvironment")]
        public bool GetAccessToken { get; set; }

        [Option('c', "cloudEnvironment", Hidden = true, HelpText = "Set environment used as a url suffix for remote calls.")]
        public string CloudEnvironment { get; set; }

        /// <summary>
        /// The type is nullable so that an absent option stays null, which ExecuteLicensingCommand
        /// uses to tell it apart from a given day count such as 0.
        /// </summary>
        [Option("borrow-license", Hidden = true, Default = null, HelpText = "Acquire or renew a borrow license lease for the specified number of days.")]
        public int? BorrowLicense { get; set; }

        [Option("acquire-floating", Default = false, HelpText = "Acquire floating license lease.")]
        public bool AcquireLicense { get; set; }

        [Option('p', "product-type", Hidden = true, HelpText = "Set productType, the default value is empty")]
        public string ProductType { get; set; }

        [Option("renew-floating", Default = null, HelpText = "Renew floating license lease with the given token.")]
        public string RenewLease { get; set; }

        [Option("return-floating", Default = null, HelpText = "Return floating license lease with the given token.")]
        public string ReturnLease { get; set; }

        [Option("return-borrow", Hidden = true, Default = null, HelpText = "Return a borrowed license before the expiration date.")]
        public string ReturnBorrow { get; set; }

        [Option("showRemoteEntitlements", Default = false, HelpText = "Show available entitlements from remote (cloud or licensing server.")]
        public bool ShowRemoteEntitlements { get; set; }

        [Option("activateSession", Default = false, HelpText = "Activate a licensing session for a given organization of the user.")]
        public bool ActivateSession { get; set; }

        [Option("destroySession", Default = false, HelpText = "Destroy the license session associated to the given guid.")]
        public bool DestroySession { get; set; }

        [Option("sessionId", Default = null, HelpText = "A license session id.")]
        public string SessionId { get; set; }

        [Option("organization", Default = null, HelpText = "The user's organization.")]
        public string Organization { get; set; }

        [Option("accessToken", Default = null, HelpText = "Optional access token used to request license server API. If token is not provided, accessToken file from Hub will be used instead.")]
        public string AccessToken { get; set; }

        [Option("username", Default = null, HelpText = "Optional user name used to request license server API. Must be used with --password")]
        public string Username { get; set; }

        [Option("password", Default = null, HelpText = "Optional password used to request license server API. Must be used with --username")]
        public string Password { get; set; }


        [Option("activate-all", Default = false, HelpText = "Activate all subscriptions assigned to the user on the current machine. Must be used with --accessToken or --username and --password.")]
        public bool ActivateAll { get; set; }

        [Option("deactivate-all", Default = false, HelpText = "Deactivate all subscriptions assigned to the user on the current machine. Must be used with --accessToken or --username and --password.")]
        public bool DeactivateAll { get; set; }

        [Option("disable-auto-shutdown", Default = false, HelpText = "Disable licensing client's auto shutdown. Default value is false.")]
        public bool DisableAutoShutdown { get; set; }

        [Option("packages-download-acl", Default = false, HelpText = "Download list of packages access control list.")]
        public bool PackagesDownloadACL { get; set; }

        [Option("packages-show-acl", Default = false, HelpText = "Show list of packages access control list.")]
        public bool PackagesShowACL { get; set; }

        /// <summary>
        /// ActivateUlfArgument, UpdateUlfArgument and ReturnUlfArgument also serve as Option long
        /// names below, so changing one of them changes the accepted command line.
        /// </summary>
        public const string SyncEntitlementsArgument = "syncEntitlements";
        public const string ActivateAllArgument = "activate-all";
        public const string DeactivateAllArgument = "deactivate-all";
        public const string ActivateUlfArgument = "activate-ulf";
        public const string UpdateUlfArgument = "update-ulf";
        public const string ReturnUlfArgument = "return-ulf";

        [Option("generate-activation-request", Default = false, HelpText = "Generate license activation request file.")]
        public bool GenerateActivationFile { get; set; }

        [Option("activation-folder-path", Default = null, HelpText = "Folder path to generate license activation request file in.")]
        public string ActivationFolderPath { get; set; }

        [Option("activation-product-name", Default = null, HelpText = "Product name for license activation request.")]
        public string ActivationProductName { get; set; }

        [Option("activation-product-version", Default = null, HelpText = "Product version for license activation request.")]
        public string ActivationProductVersion { get; set; }

        [Option("generate-alf-request", Default = false, HelpText = "Generate license request for offline/manual activation of the Quabevia_lic.ulf (use " +
                                                                                          " with --activation-product-name and --activation-file-path)")]
        public bool GenerateAlfFile { get; set; }

        [Option("activation-file-path", Default = null, HelpText = "File path to generate license activation request file in.")]
        public string ActivationFilePath { get; set; }

        #region Genesis commands

        [Option("update-license", Default = false, HelpText = "Update Quabevia license file on the current machine. Must be used with --accessToken or --username and --password.")]
        public bool UpdateLicense { get; set; }

        [Option("show-seats", Default = false, HelpText = "List all subscriptions that are assigned to the current user. This command must be used with --accessToken or --username and --password. Optionally, --organization can be used with this command to filter the results for a given organization. The output will indicate whether the subscription is already activated on the current machine or not.")]
        public bool ShowSeats { get; set; }

        [Option(ActivateUlfArgument, Default = false, HelpText = "Acquire Quabevia ULF license file. Add --serial parameter to activate a PRO license")]
        public bool ActivateUlf { get; set; }

        [Option("serial", Default = null, HelpText = "The serial number to activate a PRO ULF license file")]
        public string Serial { get; set; }

        [Option(UpdateUlfArgument, Default = false, HelpText = "Update Quabevia ULF license file")]
        public bool UpdateUlf { get; set; }

        [Option(ReturnUlfArgument, Default = false, HelpText = "Return Quabevia ULF license file")]
        public bool ReturnUlf { get; set; }

        /// <summary>
        /// Any one of these switches marks the run as a licensing command. The string and nullable
        /// options count as set whenever they are non-null, so even an empty token given to
        /// "--renew-floating" counts.
        /// </summary>
        public bool ExecuteLicensingCommand => DestroySession || ActivateSession || ShowRemoteEntitlements || AcquireLicense || BorrowLicense != null || RenewLease != null || ReturnLease != null || ReturnBorrow != null;

        /// <summary>
        /// Groups the account and ULF switches. Several of them need credentials, according to
        /// their help text.
        /// </summary>
        public bool ExecuteGenesisLicensingCommand => UpdateLicense || ActivateAll || DeactivateAll || ShowSeats || ActivateUlf || UpdateUlf || ReturnUlf || GetAccessToken;

        /// <summary>
        /// Either package ACL switch marks the run as a package command.
        /// </summary>
        public bool ExecutePackageCommand => PackagesDownloadACL || PackagesShowACL;
        /// <summary>
        /// Either request-generation switch marks the run as a license activation command.
        /// </summary>
        public bool ExecuteLicenseActivationCommand => GenerateActivationFile || GenerateAlfFile;
        #endregion

        /// <summary>
        /// This property has no Option attribute, so the parser leaves it at its empty default
        /// unless it is set in code. RunAsync passes it to the client start analytics event.
        /// </summary>
        public IEnumerable<string> Args { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// Is resolved from the container. Its constructor logs startup details, and RunAsync hands the
    /// real work to the injected IExecutor inside an analytics span.
    /// </summary>
    class Program
    {
        readonly Options               m_Options;
        readonly TextWriter            m_Output;
        readonly ILogger<Program>      m_Logger;
        readonly IRunningOptions       m_RunningOptions;
        readonly IServicesConfiguration m_ServicesConfig;
        readonly LicensingServiceConfiguration m_LicensingConfig;
        readonly AnalyticService m_AnalyticService;
        readonly IExecutor m_Executor;

        void LogOSVersion()
        {
            m_Logger.LogInformation("Current OS: " + PlatformHelper.RuntimeInfo.OSVersion);
        }

        void LogClientVersion()
        {
            Assembly clientAssembly = Assembly.GetEntryAssembly();
            // The "as" cast yields null if the attribute array is of another type. The pattern
            // check below covers both null and empty results.
            var infoVersionArray = clientAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute[];

            FileVersionInfo clientFileVersionInfo = FileVersionInfo.GetVersionInfo(clientAssembly.Location);

            // Only the first informational version attribute is logged.
            if (infoVersionArray is { Length:>0 })
            {
                var productVersion = "Client product version: " + infoVersionArray[0].InformationalVersion;
                m_Logger.LogInformation(productVersion);
            }

            var assemblyVersion = clientAssembly.GetName()?.Version;
            if (assemblyVersion != null)
            {
                m_Logger.LogInformation($"Client assembly version: {assemblyVersion}");
            }

            if (clientFileVersionInfo.FileVersion != null)
            {
                m_Logger.LogInformation($"File version: {clientFileVersionInfo.FileVersion} ({clientAssembly.Location})");
            }
        }

        public IExecutor Executor => m_Executor;

        /// <summary>
        /// The analytic service is optional and defaults to null. Every later use goes through "?."
        /// so that a missing service is tolerated.
        /// </summary>
        public Program(
            Options                opts,
            TextWriter             consoleOut,
            ILogger<Program>       logger,
            IRunningOptions        runningOptions,
            IServicesConfiguration servicesConfig,
            LicensingServiceConfiguration licensingServiceConfig,
            IExecutor              executor,
            AnalyticService        analyticService = null)
        {
            m_Options = opts;
            m_Output = consoleOut;
            m_Logger = logger;
            m_RunningOptions = runningOptions;
            m_ServicesConfig = servicesConfig;
            m_LicensingConfig = licensingServiceConfig;
            m_AnalyticService = analyticService;
            m_Executor = executor;

            m_Logger.LogInformation("cloudEnvironment: " + runningOptions.CurrentEnvironmentInfo.FullName);
            LogClientVersion();
            LogOSVersion();

            if (opts.DebugMode)
            {
                m_Logger.LogTrace("Debug mode enabled");
            }
        }

        /// <summary>
        /// Blocks the calling thread until RunAsync finishes, as a synchronous alternative to
        /// awaiting it.
        /// </summary>
        public ExitCode Run() => RunAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        public virtual async Task<ExitCode> RunAsync()
        {
            // The span stays open across the whole run, and the finally block stamps the final
            // exit code on it before it is disposed.
            using var clientRunningSpan = LicensingClientAnalytics.ClientProcessSpanStart();
            m_Logger.LogInformation("Analytics CorrelationId: " + clientRunningSpan.CorrelationId);
            // Starts as UnknownError, so when the executor throws, that code is both recorded on
            // the span and returned.
            var exitCode = ExitCode.UnknownError;
            try
            {
                //It can make sure the client not send traceparent to web request
                AppContext.SetSwitch("System.Net.Http.EnableActivityPropagation", false);
                // The start event carries the Args property and all configuration values from the
                // services configuration.
                LicensingClientAnalytics.SendClientStartEvent(m_Options.Args, m_ServicesConfig.GetConfigs());
                m_AnalyticService?.ForceFlush(-1).ConfigureAwait(false);
                // A non-null LicensingServiceBaseUrl is logged as a closed network; the executor
                // is called the same way in either case.
                if (m_LicensingConfig.LicensingServiceBaseUrl != null)
                {
                    m_Logger.LogInformation("Closed network detected.");
                }
                exitCode = await m_Executor.RunAsync();
                return exitCode;
            }
            catch (Exception e)
            {
                // The exception is not rethrown. Only its message goes to analytics, and control
                // falls through to return UnknownError.
                LicensingClientAnalytics.SendTopApplicationError(e.Message);
            }
            finally
            {
                // The finally runs after the return value is computed, so exitCode already holds
                // the executor's result on success.
                clientRunningSpan.SetExitCode((int)exitCode);
                clientRunningSpan.Dispose();
                // The analytics shutdown sits in the finally, so it runs on both success and
                // failure paths.
                m_AnalyticService?.ShutDown(2000);
            }

            // Reached only after the catch block has handled an exception, so the value here is
            // UnknownError.
            return exitCode;
        }
    }
}
