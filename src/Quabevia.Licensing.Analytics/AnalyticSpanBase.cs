using System;
using System.Diagnostics;

namespace Quabevia.Licensing.Analytics
{
    /// <summary>
    /// Since OpenTelemetry ActivityEvent doesn't allow durationd being part of telemetry.
    /// This is why we need Custom Event.
    /// </summary>
    public abstract class AnalyticSpanBase : IDisposable
    {
        protected AnalyticSpanBase(string name)
        {
            Activity = AnalyticService.StartActivity(name);
        }

        public Activity Activity { get; }

        /// <summary>
        /// Correlation Id that links one or more events.
        /// </summary>
        public string CorrelationId => Activity?.RootId;

        /// <summary>
        /// Duration of a code block wrapped in an "using ()" statement.
        /// </summary>
        public long? Duration
        {
            get => m_Duration;
            private set
            {
                m_Duration = value;
                // Storing the duration also records it as the "duration" tag, so it reaches the
                // exported payload.
                AddData("duration", value);
            }
        }

        private long? m_Duration; 
        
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
        /// Add common data that is required to apply the key to every events,
        /// such as user ID if this data exist.
        /// </summary>
        /// <param name="key">Data property name</param>
        /// <param name="value">Data property value</param>
        protected void AddContext(string key, string value)
        {
            AnalyticService.SetTraceContext(Activity, key, value);
        }

        /// <summary>
        /// When overriding please don't forget to call base.Send()
        /// </summary>
        public virtual void Send()
        {
            Activity?.Stop();
            // Duration is read after Stop; for example a 12.6 ms span is stored as 13 because
            // Convert rounds. A null activity gives 0.
            Duration = Convert.ToInt64(Activity?.Duration.TotalMilliseconds);
            Activity?.Dispose();
        }
        
        public void Dispose()
        {
            // Disposing sends the span, so a using block measures the wrapped code.
            Send();
        }
    }
}
