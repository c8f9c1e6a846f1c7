/*
 * Base for one-off client analytics events that stamps each with the inherited Activity's id,
 * parent id and start time in Unix milliseconds; when Activity is null, all three fields are null.
 */
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Analytics
{
    public abstract class ClientEventBase : AnalyticEventBase
    {
        protected ClientEventBase(string name) : base(name)
        {
            AddData(LicensingClientAnalytics.CommonFieldEventId, Activity?.Id);
            AddData(LicensingClientAnalytics.CommonFieldParentId, Activity?.ParentId);
            AddData(LicensingClientAnalytics.CommonFieldTs, Activity?.StartTimeUtc.ToUnixTimeMilliseconds());
        }
    }
}
