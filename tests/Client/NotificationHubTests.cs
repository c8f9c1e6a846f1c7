/*
 * Registers only what the notifications pipe server needs, with null loggers, and starts one
 * server on a random pipe name. Two editor clients connect, and the test waits until the hub
 * counts both. It then sends one TestNotification through the hub and checks that each client
 * reads exactly one frame carrying the message type and id. TestNotification passes its class name
 * to the base constructor, and that name comes back as MessageType.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Communication.Notifications;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.Ipc.Notifications;
using Quabevia.Licensing.Stubs.Editor;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

public class NotificationHubTests
{
    sealed class TestNotification : Notification
    {
        public TestNotification() : base(nameof(TestNotification))
        {
        }
    }

    /// <summary>
    /// The notifications pipe server as the client's DI map builds it: a notification sent through
    /// the hub reaches every connected notifications client as one frame.
    /// </summary>
    [Fact]
    public async Task ANotificationReachesEveryConnectedClient()
    {
        using var provider = new ServiceCollection()
            .AddSingleton(typeof(Microsoft.Extensions.Logging.ILogger<>), typeof(NullLogger<>))
            .AddSingleton<Microsoft.Extensions.Logging.ILoggerFactory>(NullLoggerFactory.Instance)
            .AddSingleton<INotificationHub, NotificationHub>()
            .AddSingleton<ScopedPipeHandlerFactory<NotificationsPipeHandler>>()
            .AddSingleton<IMultiClientPipeServerFactory<NotificationsPipeServer>, NotificationsPipeServerFactory>()
            .BuildServiceProvider();
        // The "-notifications" suffix follows a random 12-hex-digit stem, so parallel runs do not
        // share a pipe.
        var pipe = "test-" + Guid.NewGuid().ToString("N")[..12] + "-notifications";
        using var server = provider.GetRequiredService<IMultiClientPipeServerFactory<NotificationsPipeServer>>().Create(pipe);
        server.Start();
        var hub = provider.GetRequiredService<INotificationHub>();

        await using var first = await Editor.Connect(pipe, TimeSpan.FromSeconds(10));
        await using var second = await Editor.Connect(pipe, TimeSpan.FromSeconds(10));
        // The send waits until the hub counts both clients; after 100 tries of 50 ms the loop
        // gives up quietly and the assertions report the failure.
        for (var i = 0; i < 100 && hub.ClientCount < 2; i++)
        {
            await Task.Delay(50);
        }
        await hub.SendNotification(new TestNotification { Id = "n1" });

        foreach (var client in new[] { first, second })
        {
            // Listening for one second then Assert.Single shows the notification arrives as one
            // whole frame, neither split nor repeated.
            var frames = await Editor.Listen(client, TimeSpan.FromSeconds(1));
            var notification = JObject.Parse(Assert.Single(frames));
            Assert.Equal(("TestNotification", "n1"), ((string)notification["MessageType"], (string)notification["Id"]));
        }
    }
}
