/*
 * Turns batches of finished activities into newline-delimited JSON and posts them over HTTP.
 * Export returns success at once when analytics is disabled. Otherwise it suppresses
 * instrumentation and calls SendData. SendData keeps the activities allowed by the opt-out setting
 * and exempt list, flattens each into records through AnalyticData.From, and puts a header line
 * with the common data before them. The configuration flags and URL are read from
 * IAnalyticConfiguration on every export, not once at construction. Any exception, including an
 * error status, is logged and reported as a failed batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Trace;
using BaseExporter = OpenTelemetry.BaseExporter<System.Diagnostics.Activity>;

namespace Quabevia.Licensing.Analytics.Exporters
{
    /// <summary>
    /// Export data so client can on their own way sent the data.
    /// </summary>
    public class BigQueryExporter : BaseExporter
    {
        /// <summary>
        /// Camel case applies to the record properties (type, msg, common) and to dictionary keys
        /// such as tag and header names, so "UserId" is written as "userId". The relaxed encoder
        /// leaves non-ASCII text unescaped.
        /// </summary>
        private static readonly JsonSerializerOptions k_SerializerOptions =
            new()
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // Json 处理Unicode以及转义
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase, // 驼峰命名
                DictionaryKeyPolicy = JsonNamingPolicy.CamelCase
            };

        private const string k_ContentTypeApplicationJson = "application/json";
        private readonly HttpClient m_HttpClient;
        private readonly ILogger m_Logger;
        private readonly IAnalyticConfiguration m_Configuration;
        private IDictionary<string, string> m_HeaderData;
        private ISet<string> m_BagPropertyNameToInclude;
        private ISet<string> m_OptOutExemptList;

        /// <summary>
        /// BigQuery Exporter 构造器。
        /// </summary>
        /// <param name="logger">logger interface.</param>
        /// <param name="config">远程配置信息。</param>
        /// <param name="httpClient">用于请求的网络客户端实例信息。</param>
        /// <param name="headerData">键值类型的头部数据配置</param>
        /// <param name="bagPropertyNameToInclude">要包含的内建数据名字。</param>
        /// <param name="optOutExemptList">免opt out关闭的事件名字列表。</param>
        public BigQueryExporter(ILogger<BigQueryExporter> logger, IAnalyticConfiguration config, HttpClient httpClient,
            IDictionary<string, string> headerData, ISet<string> bagPropertyNameToInclude, ISet<string> optOutExemptList)
        {
            m_Logger = logger;
            m_Configuration = config;
            m_HttpClient = httpClient;
            m_HeaderData = headerData;
            m_BagPropertyNameToInclude = bagPropertyNameToInclude;
            m_OptOutExemptList = optOutExemptList;
        }

        /// <inheritdoc />
        /// <summary>
        /// 导出数据。
        /// </summary>
        /// <param name="batch">遥测数据。</param>
        public override ExportResult Export(in Batch<Activity> batch)
        {
            if (m_Configuration.IsAnalyticsDisabled)
            {
                return ExportResult.Success; // 如果分析遥测完全禁用了，则直接可以认为发送成功。
            }
            
            // Suppression keeps the exporter's own HTTP call from being traced and fed back into
            // this exporter; the scope ends when Export returns.
            using var _ = SuppressInstrumentationScope.Begin();
            return SendData(batch);
        }

        private ExportResult SendData(in Batch<Activity> batch)
        {
            try
            {
                var telemetryDataToSend = new List<AnalyticData>();

                // Gather data
                foreach (Activity activity in batch)
                {
                    // An activity passes when its operation name is exempt or the client has not
                    // opted out. Example: opted out with exempt set {"Launch"} sends "Launch" and
                    // drops "Close"; not opted out sends both.
                    if (m_OptOutExemptList.Contains(activity.OperationName) || !m_Configuration.IsOptedOut)
                    {
                        telemetryDataToSend.AddRange(AnalyticData.From(activity, m_BagPropertyNameToInclude));
                    }
                }

                // When nothing passes, or every kept activity yields no records, no request is
                // made and the batch still counts as exported.
                if (!telemetryDataToSend.Any())
                {
                    return ExportResult.Success; // Analytic被OptOut且操作不属于免Opt out事件名称列表中的事件
                }

                // Serialize data to send.
                var data = string.Join("\n", BuildHeader(), string.Join("\n", telemetryDataToSend.Select(x => JsonSerializer.Serialize(x, k_SerializerOptions))));
                // The body's first line is the header object and each following line is one
                // record. Two records give three lines: {"common":{...}}, then
                // {"type":...,"msg":{...}} twice.
                using var request = new HttpRequestMessage(HttpMethod.Post, m_Configuration.BigQueryExportUrl);
                request.Content = new StringContent(data, Encoding.UTF8, k_ContentTypeApplicationJson);
                // The call blocks the exporter thread until the response arrives; an error status
                // throws into the catch below, so the batch fails.
                using var response = m_HttpClient.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged; returning Failure tells the calling
                // processor that this batch was not delivered.
                m_Logger.LogError(ex.Message);
                return ExportResult.Failure;
            }

            return ExportResult.Success;
        }
        
        private string BuildHeader()
        {
            // The header data is written under "common": an empty dictionary gives {"common":{}}.
            var commonHeader = new AnalyticHeader() { Common = m_HeaderData };
            return JsonSerializer.Serialize(commonHeader, k_SerializerOptions);
        }

        public class AnalyticHeader
        {
            /// <summary>
            /// Typed as object so the serializer writes the runtime dictionary's entries, not just
            /// the declared type's members.
            /// </summary>
            public object Common { get; set; }
        }

        /// <summary>
        /// One output line: Type names the event or activity, and Msg holds its key/value payload.
        /// </summary>
        public class AnalyticData
        {
            public string Type { get; set; }

            public object Msg { get; set; }

            public static IList<AnalyticData> From(Activity activity, ISet<string> bagPropertyNameToInclude)
            {
                var analyticBagData = new Dictionary<string, object>();

                AddFilterBagData(analyticBagData, bagPropertyNameToInclude, activity);
                // Tags are written after baggage, so a tag with the same key replaces the baggage
                // value.
                AddTagProperties(analyticBagData, activity.TagObjects);

                // Event records come first in event order, followed by one record for the activity
                // named by its DisplayName. An activity with two events yields three records, each
                // carrying the same filtered baggage.
                var datas = activity.Events.Select(x => From(activity, x, bagPropertyNameToInclude)).ToList();
                datas.Add(new AnalyticData() { Type = activity.DisplayName, Msg  = analyticBagData });

                return datas;
            }

            private static AnalyticData From(Activity activity, ActivityEvent activityEvent, ISet<string> bagPropertyNameToInclude)
            {
                var dict = new Dictionary<string, object>();

                AddFilterBagData(dict, bagPropertyNameToInclude, activity);
                // Event records take the event's own tags, not the activity's tags.
                AddTagProperties(dict, activityEvent.Tags);

                return new AnalyticData() { Type = activityEvent.Name, Msg = dict };
            }

            private static void AddTagProperties(IDictionary<string, object> payload, IEnumerable<KeyValuePair<string, object>> tags)
            {
                foreach (var tag in tags)
                {
                    // Assigning through the indexer lets a repeated key overwrite the earlier
                    // value instead of throwing.
                    payload[tag.Key] = SerializeType(tag.Value);
                }
            }

            private static void AddFilterBagData(IDictionary<string, object> payload, ISet<string> bagPropertyNameToInclude, Activity activity)
            {
                // A null or empty set means no baggage is copied into the payload.
                if (bagPropertyNameToInclude == null || !bagPropertyNameToInclude.Any())
                {
                    return;
                }

                // Activity.Baggage also yields items inherited from parent activities, so context
                // set on a root reaches its children's records.
                foreach (var bagItem in activity.Baggage)
                {
                    if (bagPropertyNameToInclude.Contains(bagItem.Key))
                    {
                        payload[bagItem.Key] = bagItem.Value;
                    }
                }
            }
            
            private static object SerializeType(object value)
            {
                // A TimeSpan becomes its string form, for example 1.5 seconds as
                // "00:00:01.5000000". Other values pass through unchanged to the serializer.
                return value is TimeSpan duration ? duration.ToString() : value;
            }
        }
    }
}
