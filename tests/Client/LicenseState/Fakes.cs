/*
 * Test doubles for the licence-state tests. Groups.Make builds QuabeviaLicenseEntitlementGroup
 * values directly. FakeResolverProvider puts them into a ManualResolver whose context validator
 * accepts every group, and counts UpdateResolver calls without changing anything.
 * FakeServicesConfiguration reads keys from an in-memory dictionary through
 * Microsoft.Extensions.Configuration. RecordingPipeHandler keeps a copy of each byte slice sent to
 * it.
 */
using Microsoft.Extensions.Configuration;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

/// <summary>Groups as the resolver would hold them, built by the test (signed licences are refused here).</summary>
static class Groups
{
    /// <summary>
    /// The dates passed are now, a day ago and thirty days ahead, so a group built during a test
    /// has a range that covers the present. Without a path, the file is "/nowhere/{id}.xml".
    /// Entitlements come last as a params array, so callers name the argument when they skip the
    /// optional ones.
    /// </summary>
    public static QuabeviaLicenseEntitlementGroup Make(string id, LicenseType type, string path = null, string leaseToken = null,
        DateTime? updateDate = null, params string[] entitlements) =>
        new(path ?? "/nowhere/" + id + ".xml", DateTime.UtcNow, id, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(30), updateDate, null,
            entitlements.Select(e => new Quabevia.Licensing.EntitlementResolver.License.Entitlement(e)).ToList(), new List<KeyValuePair<string, string>>(), type, "Product " + id, "QuabeviaEditor",
            leaseToken, new List<string>(), new List<string>());
}

/// <summary>Holds the given groups; every group is valid in context.</summary>
sealed class FakeResolverProvider : IEntitlementResolverProvider
{
    /// <summary>
    /// The accepting validator means resolver results never depend on the machine or the context.
    /// </summary>
    readonly ManualResolver m_Resolver = new(new AcceptingContextValidator());
    /// <summary>
    /// GetAllEntitlementGroupsDetails returns this same list, so groups added later by a test
    /// appear in the details too.
    /// </summary>
    public List<IEntitlementGroup> Groups { get; } = new();
    /// <summary>
    /// Counts UpdateResolver calls; InactiveLicenseFileCleanerTests expects exactly one.
    /// </summary>
    public int Updates { get; private set; }

    public FakeResolverProvider(params IEntitlementGroup[] groups)
    {
        Groups.AddRange(groups);
        foreach (var group in groups)
            m_Resolver.AddEntitlementGroup(group);
    }

    public IResolver Resolver => m_Resolver;
    public void AddLicenseFilter(Func<QuabeviaLicense, Result> filter) { }
    public IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsDetails() => Groups;
    /// <summary>
    /// Ignores its arguments and leaves the groups unchanged; only the counter moves.
    /// </summary>
    public Result UpdateResolver(IEnumerable<string> licenseFiles = null, IResolver resolver = null)
    {
        Updates++;
        return Result.Ok();
    }
    public event Action<IList<EntitlementGroupChangeDetails>> OnResolverChanged;
    /// <summary>
    /// Lets a test fire OnResolverChanged with an empty change list; nothing fires it unless a test
    /// calls this.
    /// </summary>
    public void RaiseResolverChanged() => OnResolverChanged?.Invoke(new List<EntitlementGroupChangeDetails>());
    public void Dispose() { }

    sealed class AcceptingContextValidator : IContextValidator
    {
        public bool IsValidInContext(IContextBoundData contextBoundData, ContextValidation contextValidation = null) => true;
        /// <summary>
        /// No ContextValidation is produced, and ComputeValidationErrors adds nothing, so errors a
        /// test puts on a group stay as they are.
        /// </summary>
        public ContextValidation GetContextValidation(IEntitlementGroup contextBoundData) => null;
        public void ComputeValidationErrors(IEntitlementGroup entitlementGroup) { }
    }
}

/// <summary>Services configuration from in-memory keys.</summary>
sealed class FakeServicesConfiguration(Dictionary<string, string> values) : IServicesConfiguration
{
    readonly IConfiguration m_Config = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
    public bool TryGetConfiguration<T>(string key, out T value)
    {
        // For a reference type, a key missing from the dictionary binds to null, so
        // TryGetConfiguration returns false and GetConfigurationOrDefault uses the default.
        value = m_Config.GetSection(key).Get<T>();
        return value != null;
    }
    public T GetConfigurationOrDefault<T>(string key, T defaultValue) => TryGetConfiguration<T>(key, out var value) ? value : defaultValue;
    /// <summary>
    /// Nested sections come back flattened under colon-joined keys, such as "a:b".
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> GetConfigs() => m_Config.AsEnumerable();
    public void Dispose() { }
}

/// <summary>A notifications client: keeps what the hub sends it.</summary>
sealed class RecordingPipeHandler : IPipeHandler
{
    public List<byte[]> Messages { get; } = new();
    public IPipeContext PipeContext => null;
    public Task StartAcceptRequests(CancellationToken cancellationToken = default) => Task.CompletedTask;
    /// <summary>
    /// Both send paths record the message the same way, and neither sends anything anywhere.
    /// </summary>
    public void SendMessage(byte[] responseBuffer, int offset = 0, int? count = null) => Record(responseBuffer, offset, count);
    public Task SendMessageAsync(byte[] messageBytes, int offset = 0, int? count = null)
    {
        Record(messageBytes, offset, count);
        return Task.CompletedTask;
    }
    void Record(byte[] buffer, int offset, int? count)
    {
        // Locking the list keeps concurrent sends from appending at the same time.
        lock (Messages)
            Messages.Add(buffer.Skip(offset).Take(count ?? buffer.Length - offset).ToArray());
    }
    public void Dispose() { }
}
