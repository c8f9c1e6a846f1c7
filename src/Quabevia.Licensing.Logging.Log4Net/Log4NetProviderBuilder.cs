/*
 * A fluent builder that configures one log4net Hierarchy and turns it into a Log4NetProvider. The
 * constructor picks the hierarchy: by name, which resets an existing one, or by assembly. Callers
 * then either load an XML file with TryLoadConfig or attach appenders and choose a level.
 * Appenders go onto the hierarchy's root at once, but the level is only stored in a field and
 * applied by ToLogProvider. ToLogProvider marks the hierarchy configured and wraps it, and each
 * call makes a new provider over the same hierarchy.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Microsoft.Extensions.Logging;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using static log4net.Appender.ManagedColoredConsoleAppender;

namespace Quabevia.Licensing.Logging.Log4Net
{
    public class Log4NetProviderBuilder
    {
        private const string k_DefaultFileLoggingPattern = "%utcdate{yyyy-MM-dd HH:mm:ss.fff} - [%6property{pid}] - [%6thread] - %-5level - [%logger] %message%newline";
        private const string k_DefaultConsoleLoggingPattern = "%d{HH:mm:ss.fff} %-5level [%logger] %message%newline";

        private readonly Hierarchy m_LoggerHierarchy;

        /// <summary>
        /// The default of All lets every event through unless WithLevel or a loaded config file
        /// supplies a stricter level.
        /// </summary>
        private Level m_RootLevel = Level.All;

        public Log4NetProviderBuilder([NotNull] string repositoryName)
        {
            // Whitespace-only names are rejected with ArgumentNullException, just like null.
            if (string.IsNullOrWhiteSpace(repositoryName))
            {
                throw new ArgumentNullException(nameof(repositoryName));
            }

            m_LoggerHierarchy = Log4NetProvider.CreateLoggerHierarchy(repositoryName);
        }

        public Log4NetProviderBuilder([NotNull] Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            m_LoggerHierarchy = Log4NetProvider.CreateLoggerHierarchy(assembly);
        }

        public bool TryLoadConfig(string configFilePath)
        {
            // Any exception, such as one from a null or malformed path, is swallowed and reported
            // as false, as is a missing file.
            try
            {
                var info = new FileInfo(configFilePath);
                if (info.Exists)
                {
                    // Clearing the flag first makes the check below reflect only this load.
                    // ConfigureAndWatch also watches the file, so later edits reconfigure the
                    // hierarchy.
                    m_LoggerHierarchy.Configured = false;
                    XmlConfigurator.ConfigureAndWatch(m_LoggerHierarchy, info);
                    if (m_LoggerHierarchy.Configured)
                    {
                        // The file's root level is copied into the field because ToLogProvider
                        // writes the field back to the root. Without the copy, the file's level
                        // would be replaced by All.
                        m_RootLevel = m_LoggerHierarchy.Root.Level;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        public Log4NetProviderBuilder WithLevel(LogLevel level)
        {
            // The level is stored, not applied. A later successful TryLoadConfig overwrites it,
            // and ToLogProvider applies whichever value was set last.
            m_RootLevel = level.ToLog4NetLevel();

            return this;
        }

        public Log4NetProviderBuilder WithRollingFile(string logFilePath, string logPattern = k_DefaultFileLoggingPattern,
            int maxFileSizeMb = 10, int maxBackups = 5)
        {
            // The appender name is the Base64 of the UTF-8 path (for example, "a.log" becomes
            // "YS5sb2c="), so each path gets its own stable name. With the defaults, the file
            // rolls at "10MB" and keeps up to 5 backups, and MinimalLock holds the file open only
            // during each write.
            var rollingFileAppender = new RollingFileAppender()
            {
                Name = Convert.ToBase64String(Encoding.UTF8.GetBytes(logFilePath)),
                Threshold = Level.All,
                File = logFilePath,
                Layout = new PatternLayout(logPattern),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = string.Format("{0}MB", maxFileSizeMb),
                MaxSizeRollBackups = maxBackups,
                LockingModel = new FileAppender.MinimalLock()
            };

            // ActivateOptions must run after the properties are set and before the appender is
            // attached, because log4net applies the file and layout settings there.
            rollingFileAppender.ActivateOptions();
            m_LoggerHierarchy.Root.AddAppender(rollingFileAppender);

            return this;
        }

        public Log4NetProviderBuilder WithColoredConsole(string logPattern = k_DefaultConsoleLoggingPattern)
        {
            var appender = new ManagedColoredConsoleAppender()
            {
                Name = "console",
                Layout = new PatternLayout(logPattern),
                Threshold = Level.All,
            };

            // Critical gets red on white and Error plain red, so the two most severe levels stay
            // visually distinct.
            appender.AddMapping(new LevelColors() {Level = Level.Critical, ForeColor = ConsoleColor.Red, BackColor = ConsoleColor.White});
            appender.AddMapping(new LevelColors() {Level = Level.Error, ForeColor = ConsoleColor.Red});
            appender.AddMapping(new LevelColors() {Level = Level.Warn, ForeColor = ConsoleColor.Yellow});
            // Info gets no colours, so it keeps the console's current colours.
            appender.AddMapping(new LevelColors() {Level = Level.Info});
            appender.AddMapping(new LevelColors() {Level = Level.Debug, ForeColor = ConsoleColor.DarkGreen});
            appender.AddMapping(new LevelColors() {Level = Level.Trace, ForeColor = ConsoleColor.DarkCyan});

            appender.ActivateOptions();
            m_LoggerHierarchy.Root.AddAppender(appender);

            return this;
        }

        public Log4NetProvider ToLogProvider()
        {
            // The root level is set here, after any config load or appender setup, so WithLevel
            // takes effect wherever it appears in the chain. Setting Configured to true marks the
            // repository ready even when no XML was loaded.
            m_LoggerHierarchy.Root.Level = m_RootLevel;
            m_LoggerHierarchy.Configured = true;

            return new Log4NetProvider(m_LoggerHierarchy);
        }

        public Microsoft.Extensions.Logging.ILoggerFactory ToLoggerFactory()
        {
            // Each call builds a new provider, and so a new LoggerFactory, over the same shared
            // hierarchy.
            return new LoggerFactory(new[] {ToLogProvider()});
        }
    }
}
