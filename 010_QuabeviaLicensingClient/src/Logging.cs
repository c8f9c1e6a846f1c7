using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Logging;
using Quabevia.Licensing.Logging.Log4Net;
using static Quabevia.Licensing.Platform.FileSystem.QuabeviaPaths;

namespace Quabevia.Licensing.Client
{
    static class Logging
    {
        /// <summary>
        /// The full path to where Quabevia.Licensing.Client.log is.
        /// </summary>
        internal static string LogFilePath => Path.Combine(LogfileDirectory, "Quabevia.Licensing.Client.log");
        /// <summary>
        /// Audit lines carry a UTC timestamp with milliseconds ahead of the message text.
        /// </summary>
        internal const string AuditPattern = "%utcdate{yyyy-MM-dd HH:mm:ss.fff} %message%newline";

        internal static string Log4NetConfigFilePath => Path.Combine(QuabeviaUserDirectory, "config", "Quabevia.Licensing.Client.logging.config");
        internal static string LoggingRulesFilePath => Path.Combine(QuabeviaUserDirectory, "config", "Quabevia.Licensing.Client.logging.rules.json");

        /// <summary>
        /// The getter is private, so only members of this class can read the factory; other code
        /// can only assign it.
        /// </summary>
        internal static ILoggerFactory LoggerFactory { private get; set; }

        internal static string AuditFilePath => Path.Combine(LogfileDirectory, "Quabevia.Entitlements.Audit.log");
        /// <summary>
        /// The audit repository name follows the namespace of LoggerAuditService, so moving that
        /// class renames the repository.
        /// </summary>
        internal static readonly string AuditRepositoryName = typeof(Audit.LoggerAuditService).Namespace;

    }
}
