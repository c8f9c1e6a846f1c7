/*
 * Broadcasts notifications to the connected pipe clients. Handlers are added to and removed from
 * one shared set under a single-slot semaphore. A send serializes the notification once and then
 * awaits every client's send concurrently while holding that same semaphore, so connect and
 * disconnect calls wait until a broadcast finishes. Send errors are logged and reported to
 * analytics instead of being rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Notifications;

namespace Quabevia.Licensing.Client.Services.Notification;

public sealed class NotificationHub : INotificationHub, IDisposable
{
    readonly ILogger<NotificationHub>       m_Logger;
    /// <summary>
    /// Because this is a set, connecting the same handler twice keeps one entry, and disconnecting
    /// an unknown handler changes nothing.
    /// </summary>
    readonly ISet<IPipeHandler>             m_Connections;
    readonly ISerializer                    m_Serializer;
    /// <summary>
    /// An initial count of 1 lets only one caller hold the set at a time.
    /// </summary>
    readonly SemaphoreSlim                  m_ConnectionsLock;

    public NotificationHub(ILogger<NotificationHub> logger)
    {
        m_Logger = logger;
        m_Connections = new HashSet<IPipeHandler>();
        m_Serializer = new JsonSerializer();
        m_ConnectionsLock = new SemaphoreSlim(1);
    }

    public int ClientCount => m_Connections.Count;

    public void ConnectClient(object sender, IPipeHandler pipeHandler)
    {
        m_ConnectionsLock.Wait();
        m_Connections.Add(pipeHandler);
        m_ConnectionsLock.Release();

        m_Logger.LogDebug("New notification client connected");
    }

    public void DisconnectClient(object sender, IPipeHandler pipeHandler)
    {
        m_ConnectionsLock.Wait();
        m_Connections.Remove(pipeHandler);
        m_ConnectionsLock.Release();

        m_Logger.LogDebug("Notification client disconnected");
    }

    public async Task SendNotification<TNotification>(TNotification notification) where TNotification : Ipc.Notifications.Notification
    {
        // With no clients, the method returns before taking the lock, so nothing is serialized.
        if (m_Connections.Count == 0)
        {
            m_Logger.LogDebug("No notification client found. Skipping notification ({Notification})", notification);
            return;
        }

        // For example, a count of 1 logs "client" and a count of 3 logs "clients".
        var clientStr = m_Connections.Count > 1 ? "clients" : "client";
        m_Logger.LogInformation("Sending notification to {m_Connections.Count} " + clientStr + ": {Notification}", m_Connections.Count, notification);

        try
        {
            await m_ConnectionsLock.WaitAsync();

            var serializedNotification = m_Serializer.Serialize(notification);
            // WhenAll completes only after every send ends, and a fault in any send reaches the
            // catch below.
            await Task
                .WhenAll(m_Connections.Select((handler) => handler.SendMessageAsync(serializedNotification)))
                .ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            m_Logger.LogError(ex, "An error occured while sending a notification");
            LicensingClientAnalytics.SendIpcError($"Send notification error: {ex.Message}");
        }
        finally
        {
            // Releasing here lets waiting ConnectClient and DisconnectClient calls proceed.
            m_ConnectionsLock.Release();
        }
    }

    public void Dispose()
    {
        m_ConnectionsLock?.Dispose();
    }
}
