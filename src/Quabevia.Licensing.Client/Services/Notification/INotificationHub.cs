/*
 * Tracks connected pipe clients, counted by ClientCount, and sends notifications to them
 * asynchronously. Connect and disconnect take a sender and a handler so they fit event
 * subscription, and SendNotification accepts only Notification subtypes.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Ipc.Notifications;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;

namespace Quabevia.Licensing.Client.Services.Notification
{
    public interface INotificationHub
    {
        int ClientCount { get; }
        void ConnectClient(object sender, IPipeHandler pipeHandler);
        void DisconnectClient(object sender, IPipeHandler pipeHandler);
        Task SendNotification<TNotification>(TNotification notification) where TNotification : Ipc.Notifications.Notification;
    }
}
