/*
 * Notifier service whose only own member is Start; stopping it is left to Dispose from
 * IDisposable.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Services.Analytics;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Ipc.Notifications;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;

namespace Quabevia.Licensing.Client.Services
{
    public interface ILicenseOfflineValidityEndingPeriodicNotifierService : IDisposable
    {
        /// <summary>
        /// Takes no arguments and returns nothing, so starting gives callers no success or failure
        /// result.
        /// </summary>
        void Start();
    }
}
