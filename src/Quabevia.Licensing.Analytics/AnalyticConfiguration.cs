using Microsoft.Extensions.Configuration;

namespace Quabevia.Licensing.Analytics
{
    /// <summary>
    /// Analytic Configuration Interface
    /// </summary>
    public interface IAnalyticConfiguration
    {
        /// <summary>
        /// Endpoint destination
        /// </summary>
        string BigQueryExportUrl { get; }

        /// <summary>
        /// Indicates the analytic is disabled
        /// </summary>
        bool IsAnalyticsDisabled { get; }

        /// <summary>
        /// Indicates the client wants to opt out tracking.
        /// </summary>
        bool IsOptedOut { get; }
    }

    /// <summary>
    /// 分析遥测配置信息。
    /// </summary>
    public class AnalyticConfiguration : IAnalyticConfiguration
    {
        private readonly IConfiguration m_Config;
        
        /// <summary>
        /// 遥测配置键名，该键名的值标识完全关闭遥测服务。
        /// </summary>
        public const string IsAnalyticsDisabledConfigKey = "Analytics:IsDisabled";
        private const bool k_IsAnalyticsDisabledDefault = false;
        
        /// <summary>
        /// 遥测配置键名，该键名的值标识关闭遥测服务。但是仍受免关闭清单过滤机制影响。
        /// </summary>
        public const string IsAnalyticsOptedOutConfigKey = "Analytics:OptOut";
        private const bool k_IsAnalyticsOptedOutDefault = false;
        
        /// <summary>
        /// Telemetry URL 关键字。
        /// </summary>
        public const string BigQueryExportUrlConfigKey = "Analytics:BigQueryExportUrl";
        private const string k_BigQueryExportUrlDefault = "https://cdp.telemetry.example/v1/events";

        public AnalyticConfiguration(IConfiguration config)
        {
            m_Config = config;
        }
        
        /// <summary>
        /// 获取分析遥测数据的目标URL。
        /// </summary>
        public string BigQueryExportUrl => GetValue(BigQueryExportUrlConfigKey, k_BigQueryExportUrlDefault);
        
        /// <summary>
        /// 获取分析遥测 Analytic 是否被禁用。
        /// </summary>
        public bool IsAnalyticsDisabled => GetValue(IsAnalyticsDisabledConfigKey, k_IsAnalyticsDisabledDefault);
        
        /// <summary>
        /// 获取客户端是否关闭遥测服务。
        /// </summary>
        public bool IsOptedOut => GetValue(IsAnalyticsOptedOutConfigKey, k_IsAnalyticsOptedOutDefault);
        
        /// <summary>
        /// With a null configuration, every setting falls back to its default: enabled, not opted
        /// out, default URL.
        /// </summary>
        private T GetValue<T>(string key, T defaultValue)
        {
            if (m_Config != null)
            {
                // A missing key or an unconvertible value both yield the default; values are read
                // on every access, so reloaded configuration takes effect.
                return m_Config.GetValue(key, defaultValue);
            }
            
            return defaultValue;
        }
    }
}
