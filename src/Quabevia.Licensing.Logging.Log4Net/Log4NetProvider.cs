/*
 * Hands out Log4NetLogger instances bound to one log4net Hierarchy and caches one per category
 * name. The builder gets the hierarchy through the static CreateLoggerHierarchy helpers,
 * configures it and passes it to the internal constructor. Dispose flushes and shuts down that
 * hierarchy once. The static constructor publishes the process id as a global log4net property,
 * which the builder's default file pattern reads as %property{pid}.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Extensions.Logging;
using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Quabevia.Licensing.Logging.Log4Net
{
    [ProviderAlias("Log4Net")]
    public sealed class Log4NetProvider : ILoggerProvider
    {
        public const string ProviderAlias = "Log4Net";
        private readonly Hierarchy m_LoggerRepository;
        private readonly ConcurrentDictionary<string, Log4NetLogger> m_Loggers;

        private readonly object m_DisposeLock;
        private bool m_Disposed;

        static Log4NetProvider()
        {
            // A static constructor runs once, before the first instance is created, so the
            // property is set before any logger from this provider writes.
            log4net.GlobalContext.Properties["pid"] = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
        }
        
        internal Log4NetProvider(Hierarchy loggerRepository)
        {
            m_LoggerRepository = loggerRepository;
            m_Loggers = new ConcurrentDictionary<string, Log4NetLogger>();

            m_DisposeLock = new object();
            m_Disposed = false;
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Under concurrent first calls for the same category, GetOrAdd may run the factory
            // more than once, but only one instance is stored and returned to every caller.
            return m_Loggers.GetOrAdd(categoryName, CreateLog4NetLogger);
        }

        private Log4NetLogger CreateLog4NetLogger(string name)
        {
            return new Log4NetLogger(m_LoggerRepository.Name, name);
        }

        public void Dispose()
        {
            // The lock plus the flag turn every Dispose after the first into a no-op, even when
            // calls race.
            lock (m_DisposeLock)
            {
                if (!m_Disposed)
                {
                    // Flush waits up to 2000 ms for appenders to write buffered events before
                    // Shutdown closes them. Loggers handed out earlier still point at the
                    // shut-down repository.
                    m_LoggerRepository?.Flush(2000);
                    m_LoggerRepository?.Shutdown();

                    m_Loggers.Clear();

                    m_Disposed = true;
                }
            }
        }

        internal static Hierarchy CreateLoggerHierarchy([NotNull] string repositoryName)
        {
            // An existing Hierarchy with the same name is reused and reset, which drops its
            // appenders and levels. log4net's CreateRepository throws for a name that is already
            // registered.
            foreach (var repository in LogManager.GetAllRepositories())
            {
                if (repository.Name == repositoryName)
                {
                    if (repository is Hierarchy hierarchy)
                    {
                        hierarchy.ResetConfiguration();
                        return hierarchy;
                    }
                }
            }

            return (Hierarchy) LogManager.CreateRepository(repositoryName, typeof(Hierarchy));
        }

        internal static Hierarchy CreateLoggerHierarchy([NotNull] Assembly assembly)
        {
            // Returns the repository log4net ties to the assembly without resetting it, so any
            // earlier configuration of that repository stays in place.
            return (Hierarchy) LogManager.GetRepository(assembly);
        }
    }
}
