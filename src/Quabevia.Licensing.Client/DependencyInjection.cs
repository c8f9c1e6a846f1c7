/*
 * Registers the licensing client's services in a dependency injection container, picking the set
 * from the command-line Options. ConfigureServices always adds the shared services first: options,
 * logging, the context provider, the file system, configuration built from layered JSON files, and
 * analytics. It then checks the mode flags in a fixed order and adds only what that mode's
 * executor needs, or the full license server when no flag is set. Most helpers add typed
 * HttpClients with analytics and logging handlers, and some also add a retry policy.
 * Configuration, analytics and audit singletons are built by factories on first resolution, and
 * SetHttpClientDefaultProxyCredentials has to run once the provider exists.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using CommandLine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Audit;
using static Quabevia.Licensing.Client.Audit.BatchedRemoteAuditService;
using Quabevia.Licensing.Client.CommandExecutors;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Communication.Controllers;
using Quabevia.Licensing.Client.Communication.Notifications;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Infrastructure;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Analytics;
using Quabevia.Licensing.Client.Services.Helpers;
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.Client.Services.Package;
using Quabevia.Licensing.Client.Services.Replication;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Infrastructure.FileSystem;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Logging.Log4Net;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;
using Quabevia.ProxyHelper;

using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using System.Net.Http.Headers;

namespace Quabevia.Licensing.Client
{
    public static class DependencyInjection
    {
        /// <summary>
        /// The options are left at their defaults, so scope validation and build-time validation of
        /// the registrations stay off, just as with the plain BuildServiceProvider overload.
        /// </summary>
        public static ServiceProvider BuildServiceProviderSafely(this IServiceCollection services)
        {
            return services.BuildServiceProvider(new ServiceProviderOptions());
        }

        internal static IServiceCollection ConfigureSharedServices(this IServiceCollection services,
            TextWriter consoleOut, Options options)
        {
            // RunningOptions is built right here instead of being resolved, so the same instance
            // can go to AddLogging before any provider exists and can also be registered as a
            // singleton.
            IRunningOptions runningOptions = new RunningOptions(options.DisableFileWatcher, options.CloudEnvironment);
            // Options, running options and the console writer are registered as ready-made
            // instances, so every resolution returns these same objects. Program is transient, so
            // each resolution builds a new one from the container.
            return services
                .AddSingleton(options)
                .AddSingleton(runningOptions)
                .AddSingleton(consoleOut)
                .AddLogging(options.DebugMode, runningOptions)
                .AddSingleton<ICredentials, ProxyHelperCredentials>()
                .AddContextProvider()
                .AddSingleton<GetCurrentUtcDateTime>(p => new GetCurrentUtcDateTime(() => DateTime.UtcNow))
                .AddSingleton<IFileSystem, global::Quabevia.Licensing.Platform.FileSystem.FileSystem>()
                .AddSingleton<IPlatformPermissionService, PlatformPermissionService>()
                .AddSingleton<IRuntimeInfo, RuntimeInfo>()
                .AddClientConfiguration()
                .AddCertificateStore()
                .AddLicensingClientAnalytics()
            
                .AddTransient<Program>();
        }

        /// <summary>
        /// The default, long-running mode. Several helpers register the same types again through
        /// AddLicensePeriodicUpdateService and AddManualLicenseActivationService. Because
        /// AddSingleton is used and not TryAdd, that adds extra descriptors, and single resolution
        /// takes the last one.
        /// </summary>
        public static IServiceCollection ConfigureLicenseServer(this IServiceCollection services, Options opts)
        {
            return services
                .AddTransient<IExecutor, PipeServerExecutor>()
                .AddServiceConfiguration()
                .AddFloatingLicensingService()
                .AddGenesisClientWithLogging()
                .AddPackageService()
                .AddEntitlementResolverProvider()
                .AddEntitlementAudits()
                .AddReplicationService()
                .AddSingleton<ILicenseLoader, LicenseLoader>()
                .AddSingleton<IReturnEntitlementGroupService, ReturnEntitlementGroupService>()
                .AddGenesisLicensingService()
                .AddLicenseFileCleaner()
                .AddLicensingOrchestrator()
                .AddPackageEnforcer()
                .AddMultiClientPipeServer()
                .AddManualLicenseActivationService()
                .AddNotificationsPipeServer()
                .AddLicensePeriodicUpdateService()
                .AddOptOutConfigPeriodicUpdateService();
        }

        /// <summary>
        /// Each branch below, and ConfigureLicenseServer, registers exactly one IExecutor
        /// implementation, and the shared services register none. So whichever mode is chosen, the
        /// container ends up with a single executor.
        /// </summary>
        public static IServiceCollection ConfigureServices(this IServiceCollection services, Options opts,
            TextWriter consoleOut)
        {
            // Shared services are registered in every mode, before the mode-specific ones, which
            // rely on configuration, logging and the file system being present.
            services.ConfigureSharedServices(consoleOut, opts);

            // The mode flags are checked in this order, and the first one that is set decides. If
            // several are set, only the earliest takes effect. With no flag set, the full license
            // server with pipe servers is configured.
            if (opts.ExecuteLicensingCommand)
            {
                // The licensing command turns on the console echo handler for floating licensing
                // calls. AddFloatingLicensingService registers LicensingServiceConfiguration
                // itself, which is why AddServiceConfiguration is not called in this branch.
                return services
                    .AddFloatingLicensingService(true)
                    .AddReplicationService()
                    .AddEntitlementResolverProvider()
                    .AddGenesisLicensingService()
                    .AddTransient<IExecutor, LicensingCommandExecutor>();
            }

            if (opts.ExecutePackageCommand)
            {
                // AddPackageService calls AddServiceConfiguration itself, so both configuration
                // singletons come with it. Passing true also adds the console echo handler to the
                // package HTTP client.
                return services
                    .AddPackageService(true)
                    .AddTransient<IExecutor, PackageCommandExecutor>();
            }

            if (opts.ShowContext)
            {
                // Only configuration is needed here. The context provider that the context display
                // relies on is already part of the shared services.
                return services
                    .AddServiceConfiguration()
                    .AddTransient<IExecutor, ShowContextCommandExecutor>();
            }

            if (opts.ExecuteGenesisLicensingCommand)
            {
                return services
                    .AddServiceConfiguration()
                    .AddEntitlementResolverProvider()
                    .AddGenesisLicensingService()
                    .AddGenesisClientWithLogging()
                    .AddTransient<IExecutor, GenesisLicensingCommandExecutor>();
            }

            // Here AddManualLicenseActivationService also replaces the shared IRuntimeInfo with
            // the PlatformHelper instance, so anything that resolves IRuntimeInfo in this mode
            // gets that one.
            if (opts.ExecuteLicenseActivationCommand)
            {
                return services
                    .AddServiceConfiguration()
                    .AddManualLicenseActivationService()
                    .AddEntitlementResolverProvider()
                    .AddGenesisLicensingService()
                    .AddGenesisClientWithLogging()
                    .AddTransient<IExecutor, ManualLicenseActivationCommandExecutor>();
            }
			
            if (opts.SyncEntitlements)
            {
                // Syncing uses the floating licensing client with the console echo handler, plus
                // the replication client. No entitlement resolver or Genesis service is registered
                // in this mode.
                return services
                    .AddFloatingLicensingService(true)
                    .AddReplicationService()
                    .AddTransient<IExecutor, SyncEntitlementsCommandExecutor>();
            }

            if (opts.ShowEntitlements || opts.ShowAllEntitlements)
            {
                // Both show flags lead to the same executor registration, so this registration
                // step does not tell them apart.
                return services
                    .AddServiceConfiguration()
                    .AddEntitlementResolverProvider()
                    .AddTransient<IExecutor, ShowEntitlementsCommandExecutor>();
            }

            return services.ConfigureLicenseServer(opts);
        }

        /// <summary>
        /// Call this after the provider is built. It changes the process-wide default proxy, so
        /// from then on it affects every HttpClient that uses the default proxy, and only when
        /// enableProxyAutoconfig is true.
        /// </summary>
        public static void SetHttpClientDefaultProxyCredentials(this IServiceProvider provider)
        {
            var config = provider.GetService<IConfiguration>();
            // When the key is missing, GetValue returns the given default, so the proxy setting
            // follows LicensingClientConfiguration's default until a configuration file says
            // otherwise.
            var enableProxyAutoconfig = config.GetValue<bool>(LicensingClientConfiguration.EnableProxyAutoconfigKey, LicensingClientConfiguration.EnableProxyAutoconfigDefault);
            if (enableProxyAutoconfig)
                // set default proxy credentials
                HttpClient.DefaultProxy.Credentials = provider.GetRequiredService<ICredentials>();
        }

        public static IServiceCollection AddClientConfiguration(this IServiceCollection services)
        {
            // IConfiguration is a singleton factory, so the JSON files are read, and the user file
            // created, on first resolution and not here. AddHttpClient registers
            // IConfigurationLoader again as a transient typed client. The last descriptor wins for
            // single resolution, so consumers get the typed client with the handlers below.
            // Handlers run in the order they are added: the analytics handler is outermost and the
            // logging handler sits next to the primary handler.
            services
                .AddSingleton<IConfiguration>(p => BuildClientConfiguration(p.GetService<IFileSystem>(),
                    p.GetService<IRunningOptions>(),
                    p.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(DependencyInjection).FullName)))
                .AddTransient<LoggingHttpHandler<ClientConfigurationLoader>>()
                .AddTransient<AnalyticHttpHandler<ClientConfigurationLoader>>()
                .AddSingleton<IServicesConfiguration, ServicesConfiguration>()
                .AddSingleton<ClientContextConfiguration>()
                .AddSingleton<IBatchedRemoteAuditServiceConfiguration, BatchedRemoteAuditServiceConfiguration>()
                .AddSingleton<IConfigurationLoader, ClientConfigurationLoader>()
                //client for config refresh
                .AddHttpClient<IConfigurationLoader, ClientConfigurationLoader>(client =>
                {
                    // Config refresh is kept short at 5 seconds, so an unreachable config endpoint
                    // does not hold up the caller for long.
                    client.Timeout = TimeSpan.FromSeconds(5);
                })
                .AddHttpMessageHandler<AnalyticHttpHandler<ClientConfigurationLoader>>()
                .AddHttpMessageHandler<LoggingHttpHandler<ClientConfigurationLoader>>();
            return services;
        }

        public static IConfigurationBuilder AddClientConfiguration(this IConfigurationBuilder configurationBuilder,
            IFileSystem fileSystem, IRunningOptions runningOptions, ILogger logger)
        {
            // The user file is created with an empty JSON object before it is registered, so that
            // it exists when a reload watcher is requested for it. Its contents are never
            // overwritten here, only created when absent.
            fileSystem.EnsureFile(QuabeviaPaths.UserServicesConfigurationFile, "{}");
            // Turning the watcher off only changes the reloadOnChange flags passed below. All
            // three files are still loaded once.
            if (runningOptions.DisableFileWatcher)
            {
                logger.LogInformation(
                    "Auto reload of license and config files on changed event is disabled");
            }

            // Sources are layered in order, and a later source wins on key conflicts: the cached
            // remote config for the current environment comes first, then the services file, then
            // the user file. So a user setting overrides the machine-wide file, which overrides
            // the remote cache.
            var currentEnvFilePath =
                QuabeviaPaths.GetCachedRemoteServicesConfigurationFilePath(runningOptions.CurrentEnvironmentInfo.Name);
            // The cached remote file follows only the watcher switch. The other two files go
            // through ShouldReloadConfig, which on Linux also checks that the file exists.
            var config = configurationBuilder.AddJsonFile(currentEnvFilePath,
                    optional: true,
                    reloadOnChange: !runningOptions.DisableFileWatcher)
                .AddJsonFile(QuabeviaPaths.ServicesConfigurationFile,
                    optional: true,
                    reloadOnChange: ShouldReloadConfig(QuabeviaPaths.ServicesConfigurationFile, runningOptions.DisableFileWatcher))
                .AddJsonFile(QuabeviaPaths.UserServicesConfigurationFile,
                    optional: true,
                    reloadOnChange: ShouldReloadConfig(QuabeviaPaths.UserServicesConfigurationFile, runningOptions.DisableFileWatcher));

            // This in-memory source is added after the files, so it overrides any
            // "currentEnvironment" key they contain. It always holds the environment as given, not
            // its lower-case Name.
            config.AddInMemoryCollection(new Dictionary<string, string>
                { { "currentEnvironment", runningOptions.CurrentEnvironmentInfo.FullName } });
            // A file that fails to load is logged, printed, reported to analytics and then
            // ignored, so one broken JSON file drops its own settings but does not stop the client
            // from starting.
            config.SetFileLoadExceptionHandler((context) =>
            {
                // The exception and its inner exception can each be null, so both are read with
                // null-conditional access and an absent message becomes an empty part of the text.
                var error = $"Exception: {context.Exception?.Message}, error:{context.Exception?.InnerException?.Message}";
                var message = $"Loading of config failed, File:{context.Provider.Source.Path}, {error}";
                     logger.LogWarning(message);
                     Console.WriteLine(message);
                     LicensingClientAnalytics.SendConfigurationError(context.Provider.Source.Path, error);
                    context.Ignore = true;
            });
            
            // Do not send analytics during testing
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TestingEnvironment")))
            {
                // Any non-empty value of TestingEnvironment disables analytics. The source is
                // added last, so it overrides whatever the files set for that key.
                config.AddInMemoryCollection(new Dictionary<string, string>
                    { { LicensingClientAnalytics.LicensingClientDisableAnalyticsConfigKey, "true" } });
            };
            // The builder is returned unbuilt. File sources pick up the load exception handler
            // when they are built, which is why setting it after the AddJsonFile calls still
            // covers all three files.
            return config;
        }

        public static IServiceCollection AddGenesisClientWithLogging(this IServiceCollection services)
        {
            // The handler types must be registered before AddHttpMessageHandler can resolve them
            // for each client. Analytics is outermost and logging wraps the request closest to the
            // Genesis client's primary handler.
            services.AddTransient<LoggingHttpHandler<GenesisClient>>();
            services.AddTransient<AnalyticHttpHandler<GenesisClient>>();
            services.AddGenesisClientFromConfig()
                .ConfigureGenesisHttpClient()
                .AddHttpMessageHandler<AnalyticHttpHandler<GenesisClient>>()
                .AddHttpMessageHandler<LoggingHttpHandler<GenesisClient>>(); // add logging middleware
            return services;
        }

        public static IServiceCollection AddCertificateStore(this IServiceCollection services)
        {
            // A single certificate store is shared by everything that needs the license public
            // keys.
            return services.AddSingleton<ILicensePublicKeyCertificateStore, LicensePublicKeyCertificateStore>();
        }

        public static IServiceCollection AddLicensingClientAnalytics(this IServiceCollection services)
        {
            // Every value here is computed once, at registration time, and shared by all analytics
            // events in this process. The correlation id is random for each run.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()!.Location).ProductVersion;
            // The same trace id goes both into the common header as text and to WithCorrelationId,
            // so event headers and the analytics service carry one value per run.
            var correlationId = ActivityTraceId.CreateRandom();
            // An explicit user agent from the environment wins. Otherwise
            // QUABEVIA_THISISABUILDMACHINE set to "1" (ignoring case) marks the run as a build
            // machine, and in any other case the product name taken from the assembly is used.
            var userAgent = Environment.GetEnvironmentVariable(LicensingClientAnalytics.UserAgentEnvironmentVariable) ??
                            ((Environment.GetEnvironmentVariable(LicensingClientAnalytics.UserAgentBokkenEnvironmentVariable)?.Equals("1",
                                StringComparison
                                    .OrdinalIgnoreCase) ?? false)
                                ? "CI.Quabevia.BuildMachine"
                                : CommonUtils.GetProductAndVersionFromAssembly().Item1);
            // This callback runs on first resolution of AnalyticBuilder, so the IConfiguration,
            // IRuntimeInfo, IContextProvider and IRunningOptions lookups happen then. The version,
            // user agent and correlation id were fixed at registration. The mapped configuration
            // exposes the client's disable and opt-out cache keys under the analytics library's
            // own key names, so the analytics configuration reads the client's settings. The
            // baggage names and the exempt event names are passed on to the exporter.
            services.AddAnalytics((x, p) =>
                x.WithSourceName("Licensing.Client")
                    .WithConfiguration(new ConfigurationBuilder()
                        .AddConfigurationToMappedKey(new MappedKeyConfigurationSource(p.GetService<IConfiguration>())
                            .AddMapping(LicensingClientAnalytics.LicensingClientDisableAnalyticsConfigKey, AnalyticConfiguration.IsAnalyticsDisabledConfigKey)
                            .AddMapping(LicensingClientAnalytics.AnalyticsOptOutStatusCacheConfigKey, AnalyticConfiguration.IsAnalyticsOptedOutConfigKey))
                        .Build())
                    .WithCommonHeader(new Dictionary<string, string>
                    {
                        { "version", version },
                        { "userAgent", userAgent },
                        { "licensingClientProtocolVersion", HandshakeController.ProtocolVersion },
                        { "machineId", new MachineIdGenerator(p.GetService<IRuntimeInfo>()).GetMachineId(p.GetService<IContextProvider>()) },
                        { "platform", RuntimeInformation.RuntimeIdentifier},
                        { "environment", p.GetService<IRunningOptions>().CurrentEnvironmentInfo.FullName },
                        { "correlationId", correlationId.ToString() },
                    })
                    .WithCorrelationId(correlationId)

                    .WithBagDataToInclude(new HashSet<string>
                    {
                        "productAgent",
                        "operation",
                        "externalCorrelationId"
                    })
                    .WithOptOutExemptList(new HashSet<string>
                        {
                            "licensing.client.clientStarted.v1",
                            "licensing.client.ipcStartListening.v1",
                            "licensing.client.clientRunning.v1",
                            "licensing.client.ipcConnection.v2",
                            "licensing.client.ipcRequest.v1",
                            "licensing.client.cliCommand.v1",
                            "licensing.client.error.v1",
                            "licensing.client.backgroundTask.v1",
                            "licensing.client.entitlementGroupLoaded.v2",
                            "licensing.client.entitlementGrant.v2",
                        }
                    ))
                .AddSingleton<Client.Services.Analytics.IOptOutStatusProvider>(
                    p => new Client.Services.Analytics.OptOutStatusProvider(p.GetService<ILogger<Client.Services.Analytics.OptOutStatusProvider>>() , p.GetRequiredService<IGenesisClientFactory>().CreateFromTokenCache()));
            return services;
        }

        /// <summary>
        /// The timeout is read from LicensingServiceConfiguration each time the factory configures
        /// a client. The transient error policy is added before the handlers, so it is outermost:
        /// each attempt passes again through the analytics, logging and header handlers. With
        /// delays of 100 ms and 1 s, a failing request is tried at most three times.
        /// </summary>
        public static IServiceCollection AddFloatingLicensingService(this IServiceCollection services,
            bool addConsoleLogger = false)
        {
            var httpClientBuilder = services
                .AddSingleton<LicensingServiceConfiguration>()
                .AddTransient<LoggingHttpHandler<FloatingLicensingService>>()
                .AddTransient<AnalyticHttpHandler<FloatingLicensingService>>()
                .AddTransient<HeaderHttpHandler>()
                .AddHttpClient<IFloatingLicensingService, FloatingLicensingService>(
                    (serviceProvider, client) =>
                    {
                        client.Timeout = serviceProvider.GetService<LicensingServiceConfiguration>()
                            .LicensingServiceTimeout;
                    })
                .AddTransientHttpErrorPolicy(
                    builder => builder.WaitAndRetryAsync(new[]
                    {
                        TimeSpan.FromMilliseconds(100),
                        TimeSpan.FromSeconds(1)
                    }))
                .AddHttpMessageHandler<AnalyticHttpHandler<FloatingLicensingService>>()
                .AddHttpMessageHandler<LoggingHttpHandler<FloatingLicensingService>>()
                .AddHttpMessageHandler<HeaderHttpHandler>();

            // The console echo handler is added only in CLI modes, where the caller passes true.
            // It is added last, which makes it the innermost handler, closest to the wire.
            if (addConsoleLogger)
            {
                // HttpConsoleHandler is registered only on this path. Without the flag it is never
                // added to the container.
                services.AddTransient<HttpConsoleHandler>();
                httpClientBuilder.AddHttpMessageHandler<HttpConsoleHandler>();
            }

            return services;
        }

        public static IServiceCollection AddPackageService(this IServiceCollection services,
            bool addConsoleLogger = false)
        {
            // Automatic redirects are allowed on the primary handler. The same two-step retry
            // wraps the analytics and logging handlers, so a request is tried up to three times on
            // transient HTTP errors.
            var httpClientBuilder = services
                .AddServiceConfiguration()
                .AddSingleton<PackageServiceConfiguration>()
                .AddTransient<AnalyticHttpHandler<PackageService>>()
                .AddTransient<LoggingHttpHandler<PackageService>>()
                .AddSingleton<PackagesXmlSchemaValidator>()
                .AddSingleton<IPackagesXmlReader, PackagesXmlReader>()
                .AddHttpClient<IPackageService, PackageService>()
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { AllowAutoRedirect = true })
                .AddTransientHttpErrorPolicy(
                    builder => builder.WaitAndRetryAsync(new[]
                    {
                        TimeSpan.FromMilliseconds(100),
                        TimeSpan.FromSeconds(1)
                    }))
                .AddHttpMessageHandler<AnalyticHttpHandler<PackageService>>()
                .AddHttpMessageHandler<LoggingHttpHandler<PackageService>>(); // add logging middleware

            if (addConsoleLogger)
            {
                services.AddTransient<HttpConsoleHandler>();
                httpClientBuilder.AddHttpMessageHandler<HttpConsoleHandler>();
            }

            return services;
        }

        public static IServiceCollection AddNoopPackageService(this IServiceCollection services)
        {
            // An alternative registration for IPackageService. Nothing in the modes above calls
            // it.
            return services.AddSingleton<IPackageService, NoopPackageService>();
        }

        public static IServiceCollection AddReplicationService(this IServiceCollection services)
        {
            // The client is registered before its configuration singleton. Order does not matter
            // to the container, since both are resolved lazily.
            AddReplicationServiceClient(services);
            return services.AddSingleton<ReplicationServiceConfiguration>();
        }

        public static IHttpClientBuilder AddReplicationServiceClient(this IServiceCollection services)
        {
            services.AddTransient<AnalyticHttpHandler<ReplicationService>>()
                .AddTransient<LoggingHttpHandler<ReplicationService>>();
            // The builder is returned, so a caller can add further handlers to the replication
            // client after the analytics and logging ones.
            return services.AddHttpClient<IReplicationService, ReplicationService>()
                .AddHttpMessageHandler<AnalyticHttpHandler<ReplicationService>>()
                .AddHttpMessageHandler<LoggingHttpHandler<ReplicationService>>();
        }

        public static IServiceCollection AddServiceConfiguration(this IServiceCollection services)
        {
            // Plain AddSingleton is used, so each call adds another descriptor. Resolution takes
            // the last one, and callers may invoke this helper many times during one setup.
            services.AddSingleton<LicensingServiceConfiguration>();
            services.AddSingleton<LicensingClientConfiguration>();
            return services;
        }

        public static IServiceCollection AddLicenseFileCleaner(this IServiceCollection services)
        {
            // A single cleaner instance is shared for the lifetime of the provider.
            return services.AddSingleton<InactiveLicenseFileCleaner>();
        }

        public static IServiceCollection AddLicensingOrchestrator(this IServiceCollection services)
        {
            // The orchestrator is one shared instance, which controllers and services reach
            // through the same registration.
            services.AddSingleton<ILicensingOrchestrator, LicensingOrchestrator>();
            return services;
        }

        public static IServiceCollection AddContextProvider(this IServiceCollection services)
        {
            // The context provider reads ClientContextConfiguration through GetService, so a
            // missing registration passes null to the factory instead of throwing here.
            services.AddSingleton<IContextProvider>(p => ContextProviderFactory.CreateInstance(p.GetRequiredService<ILoggerFactory>(), p.GetService<ClientContextConfiguration>()));
            return services;
        }

        public static IServiceCollection AddPackageEnforcer(this IServiceCollection services)
        {
            services.AddSingleton<IPackageEnforcer, PackageEnforcer>();
            return services;
        }

        public static IServiceCollection AddNoopPackageEnforcer(this IServiceCollection services)
        {
            services.AddSingleton<IPackageEnforcer, NoopPackageEnforcer>();
            return services;
        }

        public static IServiceCollection AddEntitlementResolverProvider(this IServiceCollection services)
        {
            // LicenseFilesMapper is transient, so each consumer gets a fresh mapper, while the
            // validator and the resolver provider are shared.
            services.AddTransient<LicenseFilesMapper>();
            services.AddSingleton<IContextValidator, ContextValidator>();
            services.AddSingleton<IEntitlementResolverProvider, EntitlementResolverProvider>();
            return services;
        }

        public static IServiceCollection AddGenesisLicensingService(this IServiceCollection services)
        {
            return services.AddSingleton<IGenesisLicensingService>(p =>
            {
                var options = p.GetService<Options>();
                // The client is always assigned by one of the three branches below before it is
                // used.
                IGenesisClient client = null;
                var clientFactory = p.GetService<IGenesisClientFactory>();
                // Credential precedence: an access token on the command line wins, then a username
                // and password pair, which is used only when both are given, and finally the
                // cached token.
                if (options.AccessToken != null)
                {
                    client = clientFactory.CreateFromToken(options.AccessToken);
                }
                else if (options.Username != null && options.Password != null)
                {
                    client = clientFactory.CreateFromLogin(options.Username, options.Password);
                }
                else
                {
                    client = clientFactory.CreateFromTokenCache();
                }

                // The explicit client fills the IGenesisClient constructor parameter, and every
                // other parameter comes from the container.
                return ActivatorUtilities.CreateInstance<GenesisLicensingService>(p, client);
            });
        }

        public static IServiceCollection AddManualLicenseActivationService(this IServiceCollection services)
        {
            // Re-registering here adds another IGenesisLicensingService descriptor. Single
            // resolution uses the last one, and every one builds the client the same way.
            services.AddGenesisLicensingService();

            services.AddSingleton<IXmlLicenseActivationRequestGenerator, XmlLicenseActivationRequestGenerator>();
            services.AddSingleton<ILicenseActivationRequestWriter, XmlLicenseActivationRequestWriter>();
            // This replaces the IRuntimeInfo registered in the shared services with the
            // PlatformHelper instance. When several registrations exist, the container resolves
            // the last one.
            services.AddSingleton<IRuntimeInfo>(PlatformHelper.RuntimeInfo);
            services.AddSingleton<IPlatformPermissionService, PlatformPermissionService>();
            // The XmlWriter class from the infrastructure file system namespace serves as the
            // stream writer factory. The global qualifier keeps it apart from
            // System.Xml.XmlWriter.
            services.AddSingleton<IStreamWriterFactory, global::Quabevia.Licensing.Infrastructure.FileSystem.XmlWriter>();
            services.AddSingleton<IManualLicenseActivationService, ManualLicenseActivationService>();

            return services;
        }

        public static IServiceCollection AddMultiClientPipeServer(this IServiceCollection services)
        {
            // Scoped, so each pipe scope gets its own mapper, and controllers are resolved from
            // that scope's provider rather than the root provider.
            services.AddScoped<IControllerMapper>(provider =>
                new ControllerMapper((messageType, pipeContext) => MapController(provider, messageType, pipeContext)));

            // A transient serializer gives each consumer its own instance.
            services.AddTransient<ISerializer, JsonSerializer>();
            services.AddSingleton<ScopedPipeHandlerFactory<ApiPipeHandler>>();
            services.AddSingleton<IMultiClientPipeServerFactory<MultiClientPipeServer>, MultiClientPipeServerFactory>();

            return services;

            // Maps an IPC message type name to a new controller instance. The names are part of
            // the pipe protocol and must match exactly, since the switch is case-sensitive. An
            // unknown type yields null, so the caller has to handle an unmapped request.
            Communication.Controllers.IController? MapController(IServiceProvider provider, string messageType, IPipeContext pipeContext)
            {
                // The pipe context is passed as an explicit argument only to controllers that take
                // it, and ActivatorUtilities matches it by type to their IPipeContext parameter.
                // For example, "HandshakeRequest" builds a HandshakeController with this pipe
                // context and everything else from the scope, while "handshakeRequest" returns
                // null.
                return messageType switch
                {
                    "BorrowLicenseRequest" => ActivatorUtilities.CreateInstance<BorrowLicenseController>(provider),
                    "HandshakeRequest" => ActivatorUtilities.CreateInstance<HandshakeController>(provider, pipeContext),
                    "EntitlementsRequest" => ActivatorUtilities.CreateInstance<EntitlementsController>(provider,
                        pipeContext),
                    "AccessTokenRequest" => ActivatorUtilities.CreateInstance<AccessTokenController>(provider),
                    "ProductNameRequest" => ActivatorUtilities.CreateInstance<ProductNameController>(provider),
                    "GetSeatsRequest" => ActivatorUtilities.CreateInstance<GetSeatsController>(provider),
                    "ActivationManagementRequest" => ActivatorUtilities.CreateInstance<ActivationManagementController>(
                        provider),
                    "ULFActivationRequest" => ActivatorUtilities.CreateInstance<ULFActivationController>(provider),
                    "UpdateLicenseRequest" =>
                        ActivatorUtilities.CreateInstance<UpdateLicenseController>(provider, pipeContext),
                    "UpdateLicenseRequestV2" =>
                        ActivatorUtilities.CreateInstance<UpdateLicenseControllerV2>(provider, pipeContext),
                    "ReturnLicenseRequest" =>
                        ActivatorUtilities.CreateInstance<ReturnLicenseController>(provider, pipeContext),
                    "ReturnBorrowRequest" =>
                        ActivatorUtilities.CreateInstance<ReturnBorrowController>(provider, pipeContext),
                    "ManualLicenseActivationRequest" =>
                        ActivatorUtilities.CreateInstance<ManualLicenseActivationController>(provider),
                    "AlfGenerationRequest" => ActivatorUtilities.CreateInstance<AlfGenerationController>(provider),
                    "EntitlementDetailsRequest" => ActivatorUtilities.CreateInstance<EntitlementDetailsController>(
                        provider, pipeContext),
                    "ReturnEntitlementGroupRequest" =>
                        ActivatorUtilities.CreateInstance<ReturnEntitlementGroupController>(provider),
                    "ReturnEntitlementGroupRequestV2" =>
                        ActivatorUtilities.CreateInstance<ReturnEntitlementGroupControllerV2>(provider),
                    "EntitlementGroupsDetailsRequest" =>
                        ActivatorUtilities.CreateInstance<EntitlementGroupsDetailsController>(provider),
                    "LicenseImportRequest" => ActivatorUtilities.CreateInstance<LicenseImportController>(provider),
                    "SerialNumberValidationRequest" =>
                        ActivatorUtilities.CreateInstance<SerialValidationController>(provider),
                    "FeatureStatusRequest" =>
                        ActivatorUtilities.CreateInstance<FeatureStatusController>(provider),
                    _ => null
                };
            }
        }

        public static IServiceCollection AddNotificationsPipeServer(this IServiceCollection services)
        {
            // The hub is a singleton, so every notifications pipe connection shares one hub.
            return services
                .AddSingleton<INotificationHub, NotificationHub>()
                .AddSingleton<ScopedPipeHandlerFactory<NotificationsPipeHandler>>()
                .AddSingleton<IMultiClientPipeServerFactory<NotificationsPipeServer>,
                    NotificationsPipeServerFactory>();
        }

        private static IConfigurationRoot BuildClientConfiguration(IFileSystem fileSystem, IRunningOptions runningOptions, ILogger logger)
        {
            // Building the root here loads every source at once: the user file is ensured, the
            // JSON files are read and the load exception handler may fire.
            return
                new ConfigurationBuilder().AddClientConfiguration(fileSystem, runningOptions, logger).Build();
        }

        public static IServiceCollection AddLogging(this IServiceCollection services, bool debugMode,
            IRunningOptions runningOptions)
        {
            // Only the watcher flag is taken from the running options, and everything else is left
            // to the overload below.
            return services.AddLogging(debugMode, runningOptions.DisableFileWatcher);
        }

        public static IServiceCollection AddLogging(this IServiceCollection services, bool debugMode,
            bool disableFileWatcher)
        {
            Action<Log4NetProviderBuilder> configureLog4Net = log4Net =>
            {
                // The main log rolls at 10 MB with 5 files kept. In debug mode the same messages
                // are also written to a colored console.
                log4Net.WithRollingFile(Logging.LogFilePath,
                    "%utcdate{yyyy-MM-dd HH:mm:ss.fff} - [%6property{pid}] - [%6thread] - %-5level - [%logger] %message%newline",
                    10, 5);
                if (debugMode)
                {
                    log4Net.WithColoredConsole(
                        "%d{HH:mm:ss.fff} %-5level [%logger] %message%newline");
                }
            };

            // Outside debug mode the minimum level is Information, and HttpClient's per-request
            // logs are raised to Warning to keep the log file small.
            Action<LoggerFilterOptions> configureOptions = options =>
            {
                // In debug mode every level down to Trace is written, and HttpClient's request
                // logs keep their default level.
                options.MinLevel = debugMode ? LogLevel.Trace : LogLevel.Information;
                if (!debugMode)
                    options.AddFilter("System.Net.Http.HttpClient", LogLevel.Warning);
            };

            return services.AddLogging(configureLog4Net, configureOptions);
        }

        public static IServiceCollection AddEntitlementAudits(this IServiceCollection services)
        {
            // AddHttpClient registers BatchAuditPublisher again as a transient typed client, and
            // the last descriptor wins. BatchedRemoteAuditService is a singleton, so it resolves
            // one publisher with the logging handler and keeps it for its lifetime.
            services
                .AddSingleton<BatchedRemoteAuditService>()
                .AddSingleton<BatchAuditPublisher>()
                .AddTransient<LoggingHttpHandler<BatchAuditPublisher>>()
                .AddHttpClient<BatchAuditPublisher>()
                .AddHttpMessageHandler<LoggingHttpHandler<BatchAuditPublisher>>();
            
            // Only local file auditing is used when the remote batch configuration is invalid.
            // Otherwise every audit goes to both the local log and the batched remote publisher.
            return services.AddSingleton<IAuditService>(serviceProvider =>
            {
                // The remote configuration is built straight from IServicesConfiguration here, not
                // resolved from its singleton registration.
                var remoteConfiguration = new BatchedRemoteAuditServiceConfiguration(serviceProvider.GetService<IServicesConfiguration>());
                // The audit log has its own log4net repository and file, kept apart from the main
                // client log. It rolls at 10 MB and keeps 5 files.
                var localLoggerFactory = new Log4NetProviderBuilder(Logging.AuditRepositoryName)
                    .WithRollingFile(Logging.AuditFilePath, Logging.AuditPattern,
                        maxFileSizeMb: 10, maxBackups: 5)
                    .ToLoggerFactory();
                var localAuditService = new LoggerAuditService(localLoggerFactory.CreateLogger<LoggerAuditService>());

                // When the configuration is invalid, BatchedRemoteAuditService is never resolved,
                // so its periodic post timer is never created.
                if (!remoteConfiguration.IsValid)
                {
                    return localAuditService;
                }

                var compositeAuditServiceLogger =
                    serviceProvider.GetService<ILogger<CompositeAuditService>>();
                // Resolving the singleton starts its timer, which first posts one period later.
                var remoteAuditService = serviceProvider.GetService<BatchedRemoteAuditService>();
                return new CompositeAuditService(compositeAuditServiceLogger, localAuditService, remoteAuditService );
            });
        }

        public static IServiceCollection AddLicensePeriodicUpdateService(this IServiceCollection services)
        {
            // The helpers called here may already be registered, which adds duplicate descriptors
            // that resolve to the last one.
            return services
                .AddServiceConfiguration()
                .AddEntitlementResolverProvider()
                .AddGenesisLicensingService()
                .AddSingleton<ILicenseOfflineValidityEndingPeriodicNotifierService, LicenseOfflineValidityEndingPeriodicNotifierService>()
                .AddSingleton<ILicensePeriodicUpdateService, LicensePeriodicUpdateService>();
        }

        public static IServiceCollection AddOptOutConfigPeriodicUpdateService(this IServiceCollection services)
        {
            // The updater targets the user services file, the same file that the client
            // configuration layers last, so any values written there take precedence over the
            // other files.
            return services
                .AddSingleton<IOptOutConfigPeriodicUpdateService>(serviceProvider
                    => new OptOutConfigPeriodicUpdateService(
                        serviceProvider.GetService<ILogger<OptOutConfigPeriodicUpdateService>>(),
                        serviceProvider.GetService<Client.Services.Analytics.IOptOutStatusProvider>(),
                        new JsonConfigFileUpdater(QuabeviaPaths.UserServicesConfigurationFile, serviceProvider.GetService<IFileSystem>()))
                );
        }

        /// <summary>
        /// Reload watching is off when the caller disables it. On Linux it is also off for a file
        /// that does not exist yet, so reloadOnChange is only asked for files that are present on
        /// that platform.
        /// </summary>
        private static bool ShouldReloadConfig(string configurationFilePath, bool disableReload = false)
        {
            if (disableReload)
            {
                return false;
            }

            // Existence is checked once, when the configuration is built. A file created
            // afterwards is not watched until the next start.
            if (PlatformHelper.RuntimeInfo.IsLinux && !File.Exists(configurationFilePath))
            {
                return false;
            }

            // On platforms other than Linux, a missing file is still watched when reloading is
            // enabled.
            return true;
        }
    }
}
