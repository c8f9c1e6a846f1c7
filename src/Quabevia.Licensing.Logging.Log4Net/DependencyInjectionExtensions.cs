/*
 * Registers a log4net-backed ILoggerProvider as a singleton in the logging builder's services.
 * Each method reads the calling assembly right away but defers the real work to a factory lambda,
 * which runs when the container first resolves the provider. That lambda makes a
 * Log4NetProviderBuilder bound to the named repository, or to the caller's assembly repository
 * when no name is given, configures it and converts it with ToLogProvider. AddLog4Net always runs
 * the caller's callback, while AddLog4NetFromConfigOrDefault runs it only when the XML file fails
 * to load.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Logging.Log4Net
{
    public static class DependencyInjectionExtensions
    {
        public static ILoggingBuilder AddLog4Net([NotNull] this ILoggingBuilder builder, [NotNull] Action<Log4NetProviderBuilder> defaultBuilder, string repositoryName = null)
        {
            // Read here, not in the factory lambda, so it names the caller of AddLog4Net rather
            // than whoever resolves the provider.
            var callingAssembly = Assembly.GetCallingAssembly();
            builder.Services.AddSingleton<ILoggerProvider>(_ =>
            {
                var providerBuilder = CreateLog4NetProviderBuilder(repositoryName, callingAssembly);
                // The null-conditional call means a null callback skips customisation, leaving
                // only the builder's default root level of All.
                defaultBuilder?.Invoke(providerBuilder);
                return providerBuilder.ToLogProvider();
            });

            return builder;
        }

        public static ILoggingBuilder AddLog4NetFromConfigOrDefault([NotNull] this ILoggingBuilder builder, [NotNull] string log4NetConfigFile,
            Action<Log4NetProviderBuilder> defaultBuilder, string repositoryName = null)
        {
            var callingAssembly = Assembly.GetCallingAssembly();
            builder.Services.AddSingleton<ILoggerProvider>(_ =>
            {
                var providerBuilder = CreateLog4NetProviderBuilder(repositoryName, callingAssembly);
                // A missing file, any exception while loading, or a file that leaves the
                // repository unconfigured makes TryLoadConfig return false, and only then does the
                // callback supply the setup.
                if (!providerBuilder.TryLoadConfig(log4NetConfigFile))
                {
                    defaultBuilder?.Invoke(providerBuilder);
                }

                return providerBuilder.ToLogProvider();
            });

            return builder;
        }

        private static Log4NetProviderBuilder CreateLog4NetProviderBuilder(string repositoryName, Assembly callingAssembly)
        {
            // A null or whitespace-only name falls back to the assembly's repository, so blank
            // names never reach the name constructor, which would reject them.
            return string.IsNullOrWhiteSpace(repositoryName) 
                ? new Log4NetProviderBuilder(callingAssembly) 
                : new Log4NetProviderBuilder(repositoryName);
        }
    }
}
