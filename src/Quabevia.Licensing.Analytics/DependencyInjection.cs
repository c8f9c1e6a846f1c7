/*
 * Registers analytics in a service collection. It adds a named HTTP client and four singletons.
 * Each singleton is built lazily from the provider and reads the ones registered before it: the
 * builder returned by the caller's callback, the configuration, the exporter fed from the
 * builder's collections, and the service. Nothing is built until InitAnalytics resolves the
 * service. Building the service calls BuildTraceProvider, which in turn resolves the exporter and,
 * through it, the builder and configuration.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Analytics.Exporters;

namespace Quabevia.Licensing.Analytics
{
    /// <summary>
    /// Dependency Injection for Analytics System
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Add Analytics in the service collection.
        /// </summary>
        public static IServiceCollection AddAnalytics(
            this IServiceCollection services,
            Func<AnalyticBuilder, IServiceProvider, AnalyticBuilder> configure)
        {
            // The name must match the one passed to CreateClient below; any other name would hand
            // the exporter a client without these default headers.
            services.AddHttpClient("HttpAnalyticsSink", client =>
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json; charset=utf-8");
            });

            // Whatever the callback returns, whether the given builder or another one, is the
            // builder that every later registration reads.
            services.AddSingleton(p => configure(new AnalyticBuilder(p), p));
            services.AddSingleton<IAnalyticConfiguration>(p =>
            {
                // Resolving the builder here runs the configure callback first, so a configuration
                // set through WithConfiguration is already in place.
                var config = p.GetService<AnalyticBuilder>().CustomConfiguration;

                // A custom configuration on the builder wins; without one, the host's
                // IConfiguration supplies the keys, and missing keys fall back to the defaults in
                // AnalyticConfiguration.
                return config == null ?
                    new AnalyticConfiguration(p.GetService<IConfiguration>()) :
                    new AnalyticConfiguration(config);
            });
            services.AddSingleton(p =>
            {
                var builder = p.GetService<AnalyticBuilder>();
                var logger = p.GetService<ILoggerFactory>().CreateLogger<BigQueryExporter>();
                var config = p.GetService<IAnalyticConfiguration>();
                var httpClient = p.GetService<IHttpClientFactory>().CreateClient("HttpAnalyticsSink");

                return new BigQueryExporter(logger, config, httpClient, builder.HeaderData,
                    builder.BaggagePropertyNamesToInclude, builder.OptOutExemptList);
            });
            
            services.AddSingleton(p =>
            {
                var builder = p.GetService<AnalyticBuilder>();
                // When analytics is disabled, BuildTraceProvider returns null and the service runs
                // with no provider, so its flush and shutdown calls return true without exporting.
                return new AnalyticService(builder.BuildTraceProvider(), builder.SourceName, builder.CorrelationId);
            });

            return services;
        }

        /// <summary>
        /// To intialize analytics, this should always be initialized at the end of the configuration statement.
        /// </summary>
        public static AnalyticService InitAnalytics(this IServiceProvider provider)
        {
            // Constructor auto initialize the trace mechanism.
            return provider.GetService<AnalyticService>();
        }
    }
}
