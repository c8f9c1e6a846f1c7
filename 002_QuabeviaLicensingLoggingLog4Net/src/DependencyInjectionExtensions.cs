using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.Logging.Log4Net
{
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        /// Registers a singleton provider. The builder callback runs lazily, when the provider is
        /// first resolved, not when this method is called.
        /// </summary>
        public static ILoggingBuilder AddLog4Net([NotNull] this ILoggingBuilder builder, [NotNull] Action<Log4NetProviderBuilder> defaultBuilder, string repositoryName = null)
        {
            builder.Services.AddSingleton<ILoggerProvider>(_ =>
            {
                // Assembly.GetCallingAssembly is evaluated inside the factory lambda, so it
                // reports whoever invokes the lambda at resolve time, not the caller of
                // AddLog4Net.
                var providerBuilder = CreateLog4NetProviderBuilder(repositoryName, Assembly.GetCallingAssembly());
                defaultBuilder?.Invoke(providerBuilder);
                return providerBuilder.ToLogProvider();
            });

            return builder;
        }

        /// <summary>
        /// If the config file exists and log4net reports the repository configured, the file wins
        /// and defaultBuilder is skipped. Otherwise defaultBuilder supplies the setup.
        /// </summary>
        public static ILoggingBuilder AddLog4NetFromConfigOrDefault([NotNull] this ILoggingBuilder builder, [NotNull] string log4NetConfigFile,
            Action<Log4NetProviderBuilder> defaultBuilder, string repositoryName = null)
        {
            builder.Services.AddSingleton<ILoggerProvider>(_ =>
            {
                var providerBuilder = CreateLog4NetProviderBuilder(repositoryName, Assembly.GetCallingAssembly());
                if (!providerBuilder.TryLoadConfig(log4NetConfigFile))
                {
                    defaultBuilder?.Invoke(providerBuilder);
                }

                return providerBuilder.ToLogProvider();
            });

            return builder;
        }

        /// <summary>
        /// A null, empty or whitespace repository name falls back to the repository of the given
        /// assembly.
        /// </summary>
        private static Log4NetProviderBuilder CreateLog4NetProviderBuilder(string repositoryName, Assembly callingAssembly)
        {
            return string.IsNullOrWhiteSpace(repositoryName) 
                ? new Log4NetProviderBuilder(callingAssembly) 
                : new Log4NetProviderBuilder(repositoryName);
        }
    }
}
