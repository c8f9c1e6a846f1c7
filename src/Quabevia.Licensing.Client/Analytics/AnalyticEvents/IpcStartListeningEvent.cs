/*
 * Reports that an IPC server began listening, with how long after process start that happened, the
 * server type and whether the channel is primary or secondary.
 */
using System;
using System.Diagnostics;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class IpcStartListeningEvent : ClientEventBase
    {
        public const string EventTypeName = "licensing.client.ipcStartListening.v1";
        
        private const string k_KeyTimeSinceProcessStart = "timeSinceProcessStart";
        private const string k_KeyIpcServerType = "ipcServerType";
        private const string k_KeyChannelType = "channelType";

        public IpcStartListeningEvent(string ipcServerType, bool isPrimary = true) : base(EventTypeName)
        {
            // Both times are in UTC, so the local offset does not skew the subtraction.
            var timeSinceProcessStart = DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime();

            // Convert.ToInt64 rounds to the nearest value with ties to even, so 1234.5 ms is
            // stored as 1234.
            AddData(k_KeyTimeSinceProcessStart, Convert.ToInt64(timeSinceProcessStart.TotalMilliseconds));
            AddData(k_KeyIpcServerType, ipcServerType);
            AddData(k_KeyChannelType, isPrimary ? "primary" : "secondary");
        }
    }
}
