using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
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

        /// <summary>
        /// Logs through log4net: the config file at Log4NetConfigFilePath wins when it exists,
        /// otherwise configureLog4Net sets it up. configureOptions sets the filters, and the rules
        /// file at LoggingRulesFilePath (e.g. {"LogLevel": {"Default": "Debug"}}), when present,
        /// adds to them.
        /// </summary>
        internal static IServiceCollection AddLogging(this IServiceCollection services,
            Action<Log4NetProviderBuilder> configureLog4Net, Action<LoggerFilterOptions> configureOptions)
        {
            return services.AddLogging(builder =>
            {
                builder.Services.Configure(configureOptions);
                builder.AddConfiguration(new ConfigurationBuilder()
                    .AddJsonFile(LoggingRulesFilePath, optional: true, reloadOnChange: false)
                    .Build());
                builder.AddLog4NetFromConfigOrDefault(Log4NetConfigFilePath, configureLog4Net);
            });
        }
    }
}
