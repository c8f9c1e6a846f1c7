/*
 * Runs the client's classes in process rather than as a separate process. The constructor
 * redirects the XDG folders and writes a services-config.json there; Dispose restores the
 * variables and deletes the folder. xUnit makes a new instance per test, so every test starts with
 * a fresh home. Settings and RemoteList are small fakes for configuration and the package service.
 * The tests cover package licensing and update delays, pipe controllers reached through
 * reflection, HTTP clients rebuilt after their handlers expire, and interrupted writes of the
 * cached remote config.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.Package;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform.FileSystem;
using Quabevia.Licensing.Stubs.RemoteServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// In-process tests whose code reads the user folders: they point XDG_DATA_HOME and
/// XDG_CONFIG_HOME at a temp folder, so they run alone, not in parallel with other tests.
/// </summary>
[CollectionDefinition(nameof(PackageEnforcerAndImportTests), DisableParallelization = true)]
[Collection(nameof(PackageEnforcerAndImportTests))]
public sealed class PackageEnforcerAndImportTests : IDisposable
{
    readonly string m_Home = Directory.CreateTempSubdirectory("client-inproc-").FullName;
    readonly string m_OldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    readonly string m_OldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public PackageEnforcerAndImportTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Home, "data"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_Home, "config"));
        var config = Path.Combine(m_Home, "data", "Quabevia", "config", "services-config.json");
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        // Written before any test builds services, so the client finds a local services config in
        // the redirected folder.
        File.WriteAllText(config, "{\"servicesConfigBaseUrl\": \"http://127.0.0.1:9/\", \"licensingDisableAnalytics\": true}");
    }

    public void Dispose()
    {
        // Restoring a variable that was unset passes null, which removes the variable again.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_OldDataHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_OldConfigHome);
        Directory.Delete(m_Home, true);
    }


    /// <summary>
    /// Settings answers from an in-memory dictionary: TryGetConfiguration converts the stored text
    /// with Convert.ChangeType. For example, "24" requested as int gives 24; a missing key gives
    /// default and false; text that cannot convert throws.
    /// </summary>
    sealed class Settings(Dictionary<string, string> values) : IServicesConfiguration
    {
        public bool TryGetConfiguration<T>(string key, out T value)
        {
            var found = values.TryGetValue(key, out var text);
            value = found ? (T)Convert.ChangeType(text, typeof(T)) : default;
            return found;
        }

        public T GetConfigurationOrDefault<T>(string key, T defaultValue) => TryGetConfiguration(key, out T value) ? value : defaultValue;
        public IEnumerable<KeyValuePair<string, string>> GetConfigs() => values;
        public void Dispose() { }
    }

    /// <summary>A package service whose remote source answers with the given list.</summary>
    sealed class RemoteList(PackageAccessControlList pacl) : IPackageService
    {
        /// <summary>
        /// Whichever remote lookup is called, the given list comes back; the local, bundled and
        /// highest-revision lookups give null.
        /// </summary>
        public bool TryInitialize(out string errorMessage) { errorMessage = null; return true; }
        public PackageAccessControlList GetPaclWithHighestRevision() => null;
        public PackageAccessControlList GetLocalPackageAccessControlList() => null;
        public PackageAccessControlList GetBundledPackageAccessControlList() => null;
        public Task<PackageAccessControlList> GetRemotePackageAccessControlList(CancellationToken c, bool d = false) => Task.FromResult(pacl);
        public Task<PackageAccessControlList> FindRemotePackageAccessControlList(CancellationToken c, bool d = false) => Task.FromResult(pacl);
        public Task<PackageAccessControlList> GetRemotePackageAccessControlList(Uri u, CancellationToken c, bool d = false) => Task.FromResult(pacl);
        public void Dispose() { }
    }

    /// <summary>
    /// The last two constructor arguments are passed as null.
    /// </summary>
    static PackageServiceConfiguration Configuration(Dictionary<string, string> values) =>
        new(NullLogger<PackageServiceConfiguration>.Instance, new Settings(values), null, null);


    /// <summary>
    /// Cases: "Com.Example.Licensed" matches the listed lower-case id and the next update comes in
    /// a day; another id is not licensed; with NoopPackageService nothing loads and the next try
    /// comes in one minute.
    /// </summary>
    [Theory]
    [InlineData("Com.Example.Licensed", true, true, 24 * 60)]
    [InlineData("com.example.other", true, false, 24 * 60)]
    [InlineData(null, false, false, 1)]
    public async Task EnforcerLicensesOnlyListedPackagesOnceAListIsLoaded(string query, bool initialized, bool licensed, int nextUpdateMinutes)
    {
        IPackageService service = initialized
            ? new RemoteList(new PackageAccessControlList { LicensedPackages = { new Package { Id = "com.example.licensed" } } })
            : new NoopPackageService();
        using var enforcer = new PackageEnforcer(NullLogger<PackageEnforcer>.Instance, service, Configuration(new()));

        var nextUpdate = await enforcer.UpdatePackageAccessControlList(CancellationToken.None);

        Assert.Equal(initialized, enforcer.IsInitialized);
        // A null query checks the listed id itself, which must stay unlicensed while no list is
        // loaded.
        Assert.Equal(licensed, enforcer.IsPackageLicensed(query ?? "com.example.licensed"));
        Assert.Equal(TimeSpan.FromMinutes(nextUpdateMinutes), nextUpdate);
    }

    /// <summary>
    /// Controllers are reached by reflection, with IControllerMapper and IController looked up by
    /// name in the client assembly.
    /// </summary>
    static Response Handle(IServiceProvider scope, Message request)
    {
        // The controllers are mapped as the pipe server maps them (DependencyInjection.AddMultiClientPipeServer).
        var assembly = typeof(DependencyInjection).Assembly;
        var mapperType = assembly.GetType("Quabevia.Licensing.Client.Communication.IControllerMapper")!;
        var controllerType = assembly.GetType("Quabevia.Licensing.Client.Communication.Controllers.IController")!;
        // GetController gets the message type and a null pipe context.
        var controller = mapperType.GetMethod("GetController")!.Invoke(scope.GetRequiredService(mapperType), [request.MessageType, null]);
        return (Response)controllerType.GetMethod("HandleRequest")!.Invoke(controller, [request])!;
    }

    [Fact]
    public void PipeRequestsWriteActivationFilesAndRefuseUnverifiedLicenses()
    {
        var services = new ServiceCollection();
        // Builds the client's full service map with default Options, with its text output sent to
        // TextWriter.Null.
        DependencyInjection.ConfigureServices(services, new Options(), TextWriter.Null);
        using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        var folder = Path.Combine(m_Home, "requests");
        var aFile = Path.Combine(m_Home, "a-file");
        File.WriteAllText(aFile, "");

        var activation = (ManualLicenseActivationResponse)Handle(scope.ServiceProvider,
            new ManualLicenseActivationRequest { FilePath = folder, ProductName = "Editor", ProductVersion = "6.1" });
        // A written activation file answers 201 with the path of licenseActivationFile.alf inside
        // the requested folder.
        Assert.Equal((201, Path.Combine(folder, "licenseActivationFile.alf")), (activation.ResponseCode, activation.FilePath));
        Assert.Contains("<ProductName>Editor</ProductName>", File.ReadAllText(activation.FilePath));
        var badFolder = Handle(scope.ServiceProvider,
            new ManualLicenseActivationRequest { FilePath = Path.Combine(aFile, "sub"), ProductName = "Editor", ProductVersion = "6.1" });
        // A folder beneath an ordinary file cannot be created, so the request answers 400.
        Assert.Equal(400, badFolder.ResponseCode);

        var alf = (AlfGenerationResponse)Handle(scope.ServiceProvider, new AlfGenerationRequest { FilePath = Path.Combine(folder, "ulf.alf") });
        Assert.Equal((201, Path.Combine(folder, "ulf.alf")), (alf.ResponseCode, alf.FilePath));
        Assert.Contains("<MachineBindings>", File.ReadAllText(alf.FilePath));
        var badAlf = Handle(scope.ServiceProvider, new AlfGenerationRequest { FilePath = Path.Combine(folder, "ulf.txt") });
        // The ALF path must end in .alf; a .txt path answers 400 with this text.
        Assert.Equal((400, "Invalid file path, it must have file extension .alf"), (badAlf.ResponseCode, badAlf.ResponseStatus));

        var ulf = Path.Combine(m_Home, "Quabevia_lic.ulf");
        File.WriteAllText(ulf, "<root><License id=\"Terms\" /></root>");
        var xml = Path.Combine(m_Home, "license.xml");
        File.WriteAllText(xml, "<root><License Id=\"Terms\" Version=\"1\"><EntitlementGroups /></License></root>");
        // Three refusals, each 400: a licence path that does not exist, a ULF refused for want of
        // a signing certificate, and an entitlement XML refused for a null certificate.
        foreach (var (path, status) in new[]
                 {
                     (Path.Combine(m_Home, "missing.ulf"), "Request parameter 'LicensePath' cannot be null or empty and should exist on disk."),
                     (ulf, "Cannot load ULF license: Incomplete configuration for the validator. Missing signing certificate"),
                     (xml, "Cannot load entitlement license: Value cannot be null. (Parameter 'certificate')"),
                 })
        {
            var import = Handle(scope.ServiceProvider, new LicenseImportRequest { LicensePath = path });
            Assert.Equal((400, status), (import.ResponseCode, import.ResponseStatus));
        }
        // No refused import leaves an entitlement licence in the data folder.
        Assert.False(File.Exists(Path.Combine(m_Home, "data", "Quabevia", "licenses", "QuabeviaEntitlementLicense.xml")));
    }

    [Fact]
    public async Task HttpClientsStillBuildAfterTheirHandlersAreRenewed()
    {
        var services = new ServiceCollection();
        DependencyInjection.ConfigureServices(services, new Options(), TextWriter.Null);
        // A handler lifetime of one second makes the first handlers expire during the 1.5-second
        // wait.
        services.ConfigureAll<Microsoft.Extensions.Http.HttpClientFactoryOptions>(o => o.HandlerLifetime = TimeSpan.FromSeconds(1));
        using var provider = services.BuildServiceProvider();
        var factory = provider.GetRequiredService<IHttpClientFactory>();
        // The named HTTP clients the client's service map registers.
        string[] names = ["GenesisClient", "IConfigurationLoader", "IFloatingLicensingService", "IPackageService", "IReplicationService", "BatchAuditPublisher"];

        foreach (var name in names) factory.CreateClient(name);
        await Task.Delay(TimeSpan.FromSeconds(1.5));

        // The server keeps running for hours: a client made after the first handlers expired must build too.
        foreach (var name in names) factory.CreateClient(name);
    }

    /// <summary>A downloaded document whose writing stops half way, as when the process ends.</summary>
    sealed class InterruptedDocument : JObject
    {
        public override void WriteTo(JsonWriter writer, params JsonConverter[] converters)
        {
            // The opening brace is flushed to the target before the throw, so a partial document
            // reaches whatever the writer writes to.
            writer.WriteStartObject();
            writer.Flush();
            throw new IOException("The process ended.");
        }
    }

    [Fact]
    public void AnInterruptedCacheWriteLeavesTheCachedDocumentWhole()
    {
        var loader = new ClientConfigurationLoader(NullLogger<ClientConfigurationLoader>.Instance, null);
        var cache = QuabeviaPaths.GetCachedRemoteServicesConfigurationFilePath("production");

        // An interrupted first write must leave no cache file; after a whole write, a second
        // interrupted write must leave the earlier document readable and unchanged.
        loader.CacheRemoteConfiguration(new InterruptedDocument(), "production");
        Assert.False(File.Exists(cache));
        loader.CacheRemoteConfiguration(new JObject { ["licensingServiceBaseUrl"] = "http://127.0.0.1:9/" }, "production");
        loader.CacheRemoteConfiguration(new InterruptedDocument(), "production");

        Assert.Equal("http://127.0.0.1:9/", (string)JObject.Parse(File.ReadAllText(cache))["licensingServiceBaseUrl"]);
    }
}
