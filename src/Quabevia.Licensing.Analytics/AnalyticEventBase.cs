using System.Diagnostics;

namespace Quabevia.Licensing.Analytics
{
    /// <summary>
    /// Base class definition for custom event.
    /// </summary>
    public abstract class AnalyticEventBase
    {
        /// <summary>
        /// Underlying <see cref="Activity"/> definition.
        /// </summary>
        public Activity Activity { get; }

        public AnalyticEventBase(string name)
        {
            // The activity is null when no listener samples this source, for example before
            // initialization or when disabled; every use is null-conditional for that reason.
            Activity = AnalyticService.StartActivity(name);
        }

        /// <summary>
        /// Correlation Id that links one or more events.
        /// </summary>
        public string CorrelationId => Activity?.RootId;

        /// <summary>
        /// Add key/value payload data to be sent to the server.
        /// </summary>
        /// <param name="key">Data property name</param>
        /// <param name="value">Data property value</param>
        protected void AddData(string key, object value)
        {
            Activity?.SetTag(key, value);
        }

        /// <summary>
        /// When overriding please don't forget to call base.Send()
        /// </summary>
        public virtual void Send()
        {
            // Stopping ends the activity and triggers the export processor; calling Send twice
            // stops an already stopped activity.
            Activity?.Stop();
            Activity?.Dispose();
        }
    }
}
