/*
 * Tests the context providers: the composite merges its children, the cache snapshots its source,
 * and the environment provider reports user, domain and host. Small fakes model a source whose
 * lookups all fail, one that records disposal, and one that blocks a refresh partway through so
 * the cache can be disposed during it.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.EntitlementContext;
using Xunit;

namespace Quabevia.Licensing.Tests.EntitlementContext;

public class ContextProviderTests
{
    // Answers no key: every lookup fails, as a provider that cannot reach its source does.
    sealed class FailingProvider : IContextProvider
    {
        public Guid ContextId { get; } = Guid.NewGuid();
        /// <summary>
        /// It lists A and B but answers neither, so callers see keys whose lookup fails.
        /// </summary>
        public IEnumerable<string> Keys => new[] { "A", "B" };
        public bool TryGetValue(string key, out string value) { value = null; return false; }
    }

    sealed class DisposableProvider : IDisposableContextProvider
    {
        public bool Disposed;
        public Guid ContextId { get; } = Guid.NewGuid();
        public IEnumerable<string> Keys => Array.Empty<string>();
        public bool TryGetValue(string key, out string value) { value = null; return false; }
        public void Dispose() => Disposed = true;
    }

    [Fact]
    public void CompositeLetsTheLastAnsweringChildWinAndDumpsOnlyNonBlankValues()
    {
        var disposable = new DisposableProvider();
        var composite = new CompositeContextProvider();
        // The children's order matters: both manual children answer "A", and the test expects the
        // later one ("second") to win. The failing child also lists "A" but gives no value, so it
        // overrides nothing.
        composite.ChildProviders.Add(new ManualContextProvider { { "A", "first" }, { "B", "b" }, { "Blank", " " } });
        composite.ChildProviders.Add(new ManualContextProvider { { "A", "second" } });
        composite.ChildProviders.Add(new FailingProvider());
        composite.ChildProviders.Add(disposable);

        // Keys is the union of every child's keys with duplicates removed, including "Blank" even
        // though its value is whitespace.
        Assert.Equal(new[] { "A", "B", "Blank" }, composite.Keys.OrderBy(k => k));
        // "Blank" is left out because its value is " ", and the failing child's keys add no
        // entries.
        Assert.Equal(new Dictionary<string, string> { ["A"] = "second", ["B"] = "b" }, composite.Dump());
        Assert.False(composite.TryGetValue("Missing", out _));

        // Disposing the composite must reach the child that implements IDisposableContextProvider.
        composite.Dispose();
        Assert.True(disposable.Disposed);
    }

    [Fact]
    public void CacheKeepsTheSnapshotAndLeavesOutKeysWhoseLookupFailed()
    {
        var source = new ManualContextProvider { { "A", "1" } };
        var failing = new CompositeContextProvider();
        failing.ChildProviders.Add(source);
        failing.ChildProviders.Add(new FailingProvider());

        using var cached = new CachedContextProvider(failing);
        // Changing the source after construction shows that values are captured when the cache is
        // built: the read below still returns "1".
        source.Entries["A"] = "2";

        Assert.Equal("1", cached.GetValue("A"));
        Assert.False(cached.TryGetValue("B", out _));
        // "B" is listed by the failing child but has no value, so it is absent from the cached
        // keys.
        Assert.Equal(new[] { "A" }, cached.Keys);
        // The test expects a one-second refresh interval to be refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => new CachedContextProvider(source, TimeSpan.FromSeconds(1)));
    }

    // Blocks every enumeration of its keys after the first until the test releases it.
    sealed class HeldProvider : IContextProvider
    {
        public readonly ManualResetEventSlim Entered = new(), Release = new();
        int m_Calls;
        public Guid ContextId { get; } = Guid.NewGuid();
        public IEnumerable<string> Keys
        {
            get
            {
                // The first enumeration, made while the cache is built, passes through. Later ones
                // signal Entered and block until Release. Interlocked is used because the refresh
                // runs on another thread.
                if (Interlocked.Increment(ref m_Calls) > 1) { Entered.Set(); Release.Wait(); }
                return new[] { "A" };
            }
        }
        public bool TryGetValue(string key, out string value) { value = "1"; return true; }
    }

    [Fact]
    public async Task ARefreshThatEndsAfterDisposeDoesNotThrow()
    {
        var source = new HeldProvider();
        var cached = new CachedContextProvider(source);

        // The refresh runs as the timer runs it, on a pool thread, and is held inside the source.
        var refresh = Task.Run(() => cached.UpdateCache());
        // The order matters: wait until the refresh is inside the source, dispose while it is
        // held, then release it. The awaited task fails the test if the refresh throws against the
        // disposed cache.
        source.Entered.Wait();
        cached.Dispose();
        source.Release.Set();

        await refresh;
    }

    [Fact]
    public void EnvironmentProviderReportsUserDomainAndHost()
    {
        var provider = new EnvironmentContextProvider(NullLogger<EnvironmentContextProvider>.Instance);

        Assert.Equal(new Dictionary<string, string>
        {
            [EnvironmentContextProvider.UserKeyName] = Environment.UserName,
            [EnvironmentContextProvider.DomainKeyName] = Environment.UserDomainName,
            [EnvironmentContextProvider.HostnameKeyName] = Environment.MachineName,
        }, provider.Dump());
        // Only the three keys above are answered.
        Assert.False(provider.TryGetValue("Other", out _));
    }
}
