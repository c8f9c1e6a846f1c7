/*
 * Internal contract with a single Start entry point that takes no arguments and returns nothing,
 * so starting the service gives callers no result or completion signal.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.Ipc.Notifications;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;

namespace Quabevia.Licensing.Client.Services.Analytics
{
    internal interface IOptOutConfigPeriodicUpdateService
    {
        void Start();
    }
}
