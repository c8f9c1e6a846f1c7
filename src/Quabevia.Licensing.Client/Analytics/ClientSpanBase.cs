/*
 * Base for client analytics spans: like ClientEventBase it records the Activity's id, parent id
 * and start time, and it adds setter-only properties that write the product agent, operation,
 * external correlation id and transaction id through AddContext rather than AddData.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Analytics
{
    public class ClientSpanBase : AnalyticSpanBase
    {
        public ClientSpanBase(string name) : base(name)
        {
            AddData(LicensingClientAnalytics.CommonFieldEventId, Activity?.Id);
            AddData(LicensingClientAnalytics.CommonFieldParentId, Activity?.ParentId);
            AddData(LicensingClientAnalytics.CommonFieldTs, Activity?.StartTimeUtc.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// Write-only: each assignment goes straight to the context and nothing can be read back.
        /// </summary>
        public string ProductAgent         { set => AddContext(LicensingClientAnalytics.TraceContextProductAgentKey, value); }
        public string Operation            { set => AddContext(LicensingClientAnalytics.TraceContextOperationKey, value); }
        public string ExternalCorrelationId { set => AddContext(LicensingClientAnalytics.TraceContextExternalCorrelationIdKey, value); }
        public string TransactionId        { set => AddContext(LicensingClientAnalytics.TraceContextTransactionIdKey, value); }
    }
}
