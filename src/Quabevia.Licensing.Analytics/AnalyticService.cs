using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using OpenTelemetry;
using OpenTelemetry.Trace;

namespace Quabevia.Licensing.Analytics
{
    /// <summary>
    /// 遥测服务
    /// </summary>
    public class AnalyticService : IDisposable
    {
        // Analytic version is not associated with a package version, its just here so the ActivitySource has a different version one to another.
        // Meaning: if you change the structure of the payload, better ensure the version is change. 
        private static Version s_AnalyticVersion = new Version("1.0");
        private TracerProvider m_TracerProvider;
        
        private static bool s_IsInitialized = false;
        private static ConcurrentBag<Func<AnalyticEventBase>> s_EventsToSendAfterInitialization = new ConcurrentBag<Func<AnalyticEventBase>>();
        private static bool s_SendEventBeforeInitialization = true;
        private static readonly object s_ReplayLock = new object();
        private readonly EventHandler m_ProcessExitHandler;

        private static ActivitySource Source { get; set; }
        private static ActivityTraceId CorrelationId { get; set; }

        public AnalyticService(TracerProvider tracerProvider, string sourceName, ActivityTraceId correlationId = default)
        {
            // Source and CorrelationId are static, so constructing a second service replaces them
            // for every event in the process.
            Source = new ActivitySource(sourceName, s_AnalyticVersion.ToString());
            CorrelationId = correlationId;
            m_TracerProvider = tracerProvider;
            // Dispose removes the handler, so a disposed service is not flushed at process exit.
            m_ProcessExitHandler = (sender, e) => FlushAndShutDown();
            AppDomain.CurrentDomain.ProcessExit += m_ProcessExitHandler;
            s_IsInitialized = true;
        }

        /// <summary>
        /// To track events that are created before the Activity is ready to listen.
        /// Note: This is a work around for plugins that won't wait for an official successful initialization of a dependency before being used.
        /// </summary>
        public static void SendEventAfterInitialization(Func<AnalyticEventBase> e)
        {
            // Once the replay has run, nothing would send a queued event, so it is sent at once.
            lock (s_ReplayLock)
            {
                if (s_SendEventBeforeInitialization)
                {
                    s_EventsToSendAfterInitialization.Add(e);
                    return;
                }
            }

            e()?.Send();
        }
        
        /// <summary>
        /// Create an ActivityEvent source.
        /// </summary>
        /// <param name="name">Name of the event</param>
        /// <returns>An activity event source</returns>
        public static Activity StartActivity(string name)
        {
            // A new root activity reuses the configured trace id, so separate events share one
            // RootId; with an ambient Activity or no id, normal parenting applies.
            Activity activity = Activity.Current == null && s_IsInitialized && CorrelationId != default ?
                Source?.StartActivity(name, ActivityKind.Internal,
                    new ActivityContext(CorrelationId, default, ActivityTraceFlags.Recorded)) :
                Source?.StartActivity(name);

            // The queued events are replayed once, on the first activity that is actually
            // recorded; the flag is reset only by Dispose.
            if (activity != null && s_SendEventBeforeInitialization)
            {
                // Checked again under the lock, so only one thread replays the queue.
                lock (s_ReplayLock)
                {
                    if (!s_SendEventBeforeInitialization)
                        return activity;

                    s_SendEventBeforeInitialization = false;
                }

                // Each replayed event creates its own activity via StartActivity, but the flag
                // is already false, so this does not recurse into the replay. Each event is
                // taken out as it is sent, so no event leaves the bag unsent.
                while (s_EventsToSendAfterInitialization.TryTake(out var e))
                {
                    e()?.Send();
                }
            }

            return activity;
        }

        /// <summary>
        /// Sets the common context information across multiple events and do not add if one exists.
        /// </summary>
        /// <param name="activity">Activity root source</param>
        /// <param name="key">Key name</param>
        /// <param name="value">Value repesent the context</param>
        public static void SetTraceContext(Activity activity, string key, string value)
        {
            // A null value is ignored, and an existing baggage item is never overwritten, so the
            // first value set for a key wins.
            if (value == null)
            {
                return;
            }

            if (activity?.GetBaggageItem(key) == null)
            {
                activity?.AddBaggage(key, value);
            }
        }

        /// <summary>
        /// 请求强制将处理后的数据缓冲以立即发送
        /// </summary>
        /// <param name="timeoutMilliseconds">发送超时毫秒数</param>
        /// <returns>So that you can await or check once in a while to see if all the telemetry are sent.</returns>
        public Task<bool> ForceFlush(int timeoutMilliseconds = Timeout.Infinite)
        {
            // Runs on a pool thread so callers can await; with no provider it reports success.
            return Task.Run(() => m_TracerProvider?.ForceFlush(timeoutMilliseconds) ?? true);
        }

        /// <summary>
        /// 尝试直接关闭遥测功能。
        /// </summary>
        /// <param name="timeoutMilliseconds">关闭超时毫秒数</param>
        /// <returns>Task finished gracefully</returns>
        public bool ShutDown(int timeoutMilliseconds = Timeout.Infinite)
        {
            return FlushAndShutDown(timeoutMilliseconds);
        }

        /// <summary>
        /// Cleanup all relevant resources.
        /// </summary>
        public void Dispose()
        {
            // The provider gets at most 500 ms to dispose; after that the static state is reset
            // even if disposal is still running.
            s_EventsToSendAfterInitialization.Clear();
            AppDomain.CurrentDomain.ProcessExit -= m_ProcessExitHandler;
            
            // give some space but moves on when the host editor is getting interrupted.
            Task.WaitAny(Task.Run(() => m_TracerProvider?.Dispose()), Task.Delay(500));

            CorrelationId = default;
            Source.Dispose();
            s_IsInitialized = false;
            s_SendEventBeforeInitialization = true;
        }

        private bool FlushAndShutDown(int timeoutMilliseconds = Timeout.Infinite)
        {
            // Disposing the current activity ends it so it can be part of the final flush.
            Activity.Current?.Dispose();

            m_TracerProvider?.ForceFlush(timeoutMilliseconds);
            return m_TracerProvider?.Shutdown(timeoutMilliseconds) ?? true;
        }
    }
}
