/*
 * Creates a per-connection handler for a pipe server, together with the state that handler needs.
 * CreatePipeHandler opens a new dependency-injection scope for each accepted pipe stream, builds
 * the handler of the given type from that scope with a numbered logger and the stream, and wraps
 * both in a PipeConnection, whose Dispose releases the handler and then the scope. PipeContext
 * holds the per-connection client details: protocol version, user agent and session identifiers.
 * It also exposes the organization, project and license session values by key.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Quabevia.Licensing.Client.Communication
{
    internal class PipeContext : IMutablePipeContext, EntitlementContext.IContextProvider
    {
        public string ExternalCorrelationId { get; set; }
        public string LicenseSessionId { get; set; }
        public string OrgId { get; set; }
        /// <summary>
        /// ProjectId can only be read through TryGetValue with ProjectKeyName.
        /// </summary>
        public string ProjectId { private get; set; }
        public string ProtocolVersion { get; private set; } = "UnknownProtocolVersion";
        public string UserAgent { get; private set; } = "UnknownUserAgent";
        /// <summary>
        /// A fresh identifier per instance, formatted as 32 hex digits without hyphens.
        /// </summary>
        public string SessionId { get; } = Guid.NewGuid().ToString("N");
        public bool EnablePacl { get; set; }
        public Guid ContextId { get; }
        public Analytics.EntitlementGrantCache EntitlementGrantCache { get; set; } = new Analytics.EntitlementGrantCache();

        public const string LicenseSessionIdKeyName = "GUID";
        public const string OrganizationKeyName = "OrgId";
        public const string ProjectKeyName = "ProjectId";

        public event Action<string, string, string> OnPipeContextUpdated;

        public void Update(string protocolVersion, string userAgent, string externalCorrelationId = null)
        {
            ProtocolVersion = protocolVersion;
            // EnablePacl is reset first, so a later Update with an older or unparseable version
            // turns it off again.
            EnablePacl = false;
            // Version.TryParse needs at least major.minor: "1.6" or "1.7.2" enable it, "1.5"
            // enables it only for the user-agent prefix below, and "1" or an unparseable string
            // leaves it false whatever the user agent.
            if (Version.TryParse(protocolVersion, out var ipcVersion))
            {
                // IPC 1.6 fixes support for LTS releases. Explicitly support it.
                if (ipcVersion.CompareTo(new Version(1,6)) >= 0)
                {
                    EnablePacl = true;
                }
                else if (userAgent.StartsWith("UnityEditor/2020.3"))
                {
                    // Special case for 2020.3 clients using IPC 1.5. The client code was missing
                    // ownership code and 2020.3 specific protocol version requests during a small
                    // window of time.
                    EnablePacl = true;
                }
            }
            UserAgent = userAgent;
            ExternalCorrelationId = externalCorrelationId;
            // Raised after every field is set, so handlers reading the context see the new values.
            OnPipeContextUpdated?.Invoke(protocolVersion, userAgent, externalCorrelationId);
        }

        /// <summary>
        /// Each known key returns true even when its value is still null; only an unknown key
        /// returns false.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            switch (key)
            {
                case OrganizationKeyName:
                    value = OrgId;
                    return true;
                case ProjectKeyName:
                    value = ProjectId;
                    return true;
                case LicenseSessionIdKeyName:
                    value = LicenseSessionId;
                    return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Lists the same three keys that TryGetValue answers, in organization, license session,
        /// project order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> Keys
        {
            get
            {
                yield return OrganizationKeyName;
                yield return LicenseSessionIdKeyName;
                yield return ProjectKeyName;
            }
        }
    }

    // Cache the service scope and name the logger on a per connection basis.
    internal class ScopedPipeHandlerFactory<TPipeHandler> : IPipeHandlerFactory where TPipeHandler : IPipeHandler
    {
        private readonly IServiceProvider m_ServiceProvider;
        /// <summary>
        /// Static, so counts are shared by every factory instance with the same handler type and
        /// are kept per type for the life of the process.
        /// </summary>
        private static ConcurrentDictionary<Type, int> s_InstanceCounts = new ConcurrentDictionary<Type, int>();

        public ScopedPipeHandlerFactory(IServiceProvider serviceProvider)
        {
            m_ServiceProvider = serviceProvider;
        }

        public PipeConnection CreatePipeHandler(PipeStream serverStream)
        {
            var pipeScope = m_ServiceProvider.CreateScope();
            // The first call for a type stores 0, and later calls store the previous count plus
            // one (0, 1, 2 …); the next line adds one to this local copy, so connections are
            // numbered from 1, and the third one logs as "#3".
            var pipeCount = s_InstanceCounts.AddOrUpdate(typeof(TPipeHandler), 0, (_, cnt) => Interlocked.Increment(ref cnt));
            var connectionNumber = Interlocked.Increment(ref pipeCount);
            var loggerName = $"{typeof(TPipeHandler)}#{connectionNumber}";
            // Falls back to a no-op logger when the scope has no ILoggerFactory.
            var logger = pipeScope.ServiceProvider.GetService<ILoggerFactory>()?.CreateLogger(loggerName) ??
                         NullLogger.Instance;
            // ActivatorUtilities resolves the remaining constructor arguments from the connection
            // scope, so scoped services the handler depends on are created once per connection.
            var pipeHandler = ActivatorUtilities.CreateInstance<TPipeHandler>(pipeScope.ServiceProvider, logger, serverStream);
            return new PipeConnection(pipeHandler, pipeScope);
        }
    }

    public sealed class PipeConnection : IDisposable
    {
        public IPipeHandler Handler { get; }
        private IDisposable m_ConnectionScope;

        public PipeConnection(IPipeHandler pipeHandler, IDisposable connectionScope)
        {
            Handler = pipeHandler;
            m_ConnectionScope = connectionScope;
        }

        public void Dispose()
        {
            // The handler is disposed before the scope, so scoped services are still alive while
            // it shuts down.
            Handler?.Dispose();
            m_ConnectionScope?.Dispose();
        }
    }
}
