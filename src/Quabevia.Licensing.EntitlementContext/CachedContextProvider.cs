using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Quabevia.Licensing.EntitlementContext
{
    /// <summary>
    /// Implementation of <see cref="IDisposableContextProvider"/> that caches values returned by a <see cref="IContextProvider"/>
    /// instance.
    /// </summary>
    /// <remarks>
    /// The Cached provider regenerates the cached values based on the period provided during the provider creation or every 
    /// hour by default.
    /// </remarks>
    public class CachedContextProvider : IDisposableContextProvider
    {
        /// <summary>
        /// Used when no period is given to the constructor.
        /// </summary>
        private static readonly TimeSpan k_DefaultInvalidationPeriod = TimeSpan.FromHours(1);
        /// <summary>
        /// Lower bound for the refresh period; each refresh queries every key of the wrapped
        /// provider.
        /// </summary>
        private static readonly TimeSpan k_MinimumInvalidationPeriod = TimeSpan.FromSeconds(10);
        
        private readonly IContextProvider m_Provider;
        private readonly TimeSpan m_InvalidationPeriod;
        private readonly Timer m_CacheTimer;
        private readonly ReaderWriterLockSlim m_CacheLock = new ReaderWriterLockSlim();

        private IDictionary<string, string> m_ContextCache;
        private readonly object m_DisposeLock = new object();
        private bool m_Disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedContextProvider"/> class.
        /// </summary>
        /// <param name="provider">
        /// The provider for which to cache the values obtained. Must not be <c>null</c>.
        /// </param>
        /// <param name="invalidationPeriod">
        /// The period at which to invalidate the cache.
        /// Must not be less than <see cref="k_MinimumInvalidationPeriod"/>. Optional. Default is
        /// <see cref="k_DefaultInvalidationPeriod"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">If <paramref name="provider"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If <paramref name="invalidationPeriod"/> is not <c>null</c> and less than <see cref="k_MinimumInvalidationPeriod"/>.
        /// </exception>
        public CachedContextProvider(IContextProvider provider, TimeSpan? invalidationPeriod = null)
        {
            // A null period falls back to the one-hour default before the check, so only explicit
            // values under ten seconds are rejected.
            m_InvalidationPeriod = invalidationPeriod.GetValueOrDefault(k_DefaultInvalidationPeriod);
            if (m_InvalidationPeriod < k_MinimumInvalidationPeriod)
            {
                throw new ArgumentOutOfRangeException(nameof(invalidationPeriod), invalidationPeriod, $"{nameof(invalidationPeriod)} must be greater than {k_MinimumInvalidationPeriod.TotalSeconds} seconds)");
            }

            m_Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            m_ContextCache = new Dictionary<string, string>();
            // The timer is created disarmed. UpdateCache arms it as a one-shot after each refresh,
            // and the call below fills the cache before the constructor returns.
            m_CacheTimer = new Timer(UpdateCache, null, Timeout.Infinite, Timeout.Infinite);
            UpdateCache();
        }

        internal void UpdateCache(object state = null)
        {
            // Values are gathered outside the lock into a fresh dictionary. Readers keep the
            // previous snapshot until the single reference swap, and keys whose lookup fails are
            // left out.
            var newCache = new Dictionary<string, string>();
            foreach (string key in m_Provider.Keys)
            {
                if (m_Provider.TryGetValue(key, out string value))
                {
                    newCache[key] = value;
                }
            }

            // Dispose takes the same monitor, so a refresh that ends after it leaves the disposed
            // lock and timer alone.
            lock (m_DisposeLock)
            {
                if (m_Disposed)
                    return;

                try
                {
                    m_CacheLock.EnterWriteLock();
                    m_ContextCache = newCache;
                }
                finally
                {
                    m_CacheLock.ExitWriteLock();
                    // A period of -1 ms disables periodic signalling. The next refresh is scheduled
                    // only once this one has finished, so refreshes never overlap.
                    m_CacheTimer.Change(m_InvalidationPeriod, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <inheritdoc />
        public Guid ContextId => m_Provider.ContextId;

        /// <inheritdoc />
        public bool TryGetValue(string key, out string value)
        {
            try
            {
                m_CacheLock.EnterReadLock();
                // Answers come from the last snapshot only. A key missing at refresh time stays
                // missing until the next refresh.
                return m_ContextCache.TryGetValue(key, out value);
            }
            finally
            {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <inheritdoc />
        public IEnumerable<string> Keys
        {
            get
            {
                try
                {
                    m_CacheLock.EnterReadLock();
                    // The keys are copied under the read lock so callers can enumerate them after
                    // the lock is released.
                    return m_ContextCache.Keys.ToList();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Releases resources associated with the cache.
        /// </summary>
        public void Dispose()
        {
            // Only the timer and lock are disposed here; the wrapped provider is left alone.
            lock (m_DisposeLock)
            {
                m_Disposed = true;
                m_CacheTimer?.Dispose();
                m_CacheLock?.Dispose();
            }
        }
    }
}
