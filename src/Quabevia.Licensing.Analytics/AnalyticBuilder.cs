using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using OpenTelemetry;
using OpenTelemetry.Trace;
using Quabevia.Licensing.Analytics.Exporters;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry.Resources;

namespace Quabevia.Licensing.Analytics
{
    /// <summary>
    /// Builder for Analytics.
    /// </summary>
    public class AnalyticBuilder
    {
        private readonly IServiceProvider m_ServiceProvider;

        /// <summary>
        /// Name of a source to be provided.
        /// </summary>
        public string SourceName { get; private set; }

        /// <summary>
        /// The correlation ID if one wants to group trace events.
        /// </summary>
        public ActivityTraceId CorrelationId { get; private set; }

        /// <summary>
        /// The custom configuration to override default configuration set in the service collection.
        /// </summary>
        public IConfiguration CustomConfiguration { get; set; }

        /// <summary>
        /// The common data to add at each event, these data should be generic such as
        /// <list type="bullet">
        /// <item>
        ///   <term>session ID</term>
        /// </item>
        /// <item>
        ///   <term>user ID</term>
        /// </item>
        /// </list>
        /// </summary>
        public IDictionary<string, string> HeaderData { get; private set; } =
            new Dictionary<string, string>();

        /// <summary>
        /// Baggage key data to include to every events sent.
        /// </summary>
        public ISet<string> BaggagePropertyNamesToInclude { get; private set; } =
            new HashSet<string>();

        /// <summary>
        /// Event name that should still be send when Opt Out is true.
        /// </summary>
        public ISet<string> OptOutExemptList { get; private set; } =
            new HashSet<string>();

        /// <summary>
        /// The provider is used only when BuildTraceProvider runs, to resolve the configuration and
        /// the exporter.
        /// </summary>
        public AnalyticBuilder(IServiceProvider serviceProvider)
        {
            m_ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// With Opt Out Exempt List
        /// </summary>
        /// <param name="events">Events Enumerable</param>
        /// <returns>Builder</returns>
        public AnalyticBuilder WithOptOutExemptList(ISet<string> events)
        {
            // The set is stored as given, not copied, so later changes to it are seen by the
            // exporter.
            OptOutExemptList = events;

            return this;
        }

        /// <summary>
        /// With Custom Configuration
        /// </summary>
        /// <param name="conf">Configuration</param>
        /// <returns>Builder</returns>
        public AnalyticBuilder WithConfiguration(IConfiguration conf)
        {
            CustomConfiguration = conf;

            return this;
        }

        /// <summary>
        /// With trackable id for all tracking event.
        /// </summary>
        /// <param name="correlationId">Trackable ID</param>
        /// <returns>Builder</returns>
        public AnalyticBuilder WithCorrelationId(ActivityTraceId correlationId)
        {
            CorrelationId = correlationId;

            return this;
        }

        public AnalyticBuilder WithSourceName(string sourceName)
        {
            SourceName = sourceName;

            return this;
        }

        /// <summary>
        /// The generic information other Event can inherit.
        /// </summary>
        /// <param name="headerData">Header data</param>
        /// <returns>Builder</returns>
        public AnalyticBuilder WithCommonHeader(IDictionary<string, string> headerData)
        {
            // The dictionary is stored as given and serialized on every export, so later changes
            // show up in later batches.
            HeaderData = headerData;

            return this;
        }

        /// <summary>
        /// Indicates which data added in Baggage should be sent to the endpoint.
        /// </summary>
        /// <param name="propertyNamesToInclude">Property name as key to include</param>
        /// <returns></returns>
        public AnalyticBuilder WithBagDataToInclude(ISet<string> propertyNamesToInclude)
        {
            BaggagePropertyNamesToInclude = propertyNamesToInclude;

            return this;
        }

        /// <summary>
        /// 初始化遥测信息采集。
        /// </summary>
        /// <returns>OpenTelemetry tracer trace.</returns>
        public TracerProvider BuildTraceProvider()
        {
            // The configuration singleton reads CustomConfiguration from this builder, so this
            // builder must already be fully configured when this runs.
            var config = m_ServiceProvider.GetService<IAnalyticConfiguration>();

            // When analytics is disabled no provider is built, and AnalyticService then holds null
            // and its flush and shutdown calls return true.
            if (config.IsAnalyticsDisabled)
            {
                return null;
            }

            // Only activities from SourceName are listened to; a source with any other name
            // produces no exported events.
            var tracerProvider = Sdk.CreateTracerProviderBuilder()
                .SetResourceBuilder(
                    ResourceBuilder.CreateDefault()
                        .AddService("Licensing.Analytic"))
                .AddSource(SourceName)
                .AddProcessor(new BatchActivityExportProcessor(m_ServiceProvider.GetService<BigQueryExporter>()))
                .Build();

            // These are process-wide static settings, so every Activity created afterwards uses
            // W3C ids, not only those from this library.
            Activity.DefaultIdFormat = ActivityIdFormat.W3C;
            Activity.ForceDefaultIdFormat = true;

            return tracerProvider;
        }
    }
}
