using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Xunit;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

public class OfflineValidityNotifierTests
{
    static readonly DateTime Now = new(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);
    static readonly double[] Days = [7, 3, 1];

    [Theory]
    // hours until the offline validity ends -> the configured days now due (none: -1), hours until the next check
    [InlineData(24 * 10, -1, 24)]          // 10 days left: nothing due; 7-day moment is 3 days away, capped at a day
    [InlineData(24 * 7 + 5, -1, 5)]        // the 7-day moment comes in 5 hours
    [InlineData(24 * 5, 7, 24)]            // inside 7 days; the 3-day moment is 2 days away
    [InlineData(24 * 2, 3, 24)]            // inside 3 days; the 1-day moment is in a day
    [InlineData(10, 1, 24)]                // inside the last day; no moment left
    [InlineData(-1, -1, 24)]               // already over: nothing is due any more
    public void TheNotificationsFollowTheConfiguredDays(int hoursLeft, double dueDays, int nextCheckHours)
    {
        var end = Now.AddHours(hoursLeft);

        Assert.Equal(dueDays < 0 ? null : dueDays, LicenseOfflineValidityEndingPeriodicNotifierService.GetDueIntervalDays(end, Days, Now));
        Assert.Equal(TimeSpan.FromHours(nextCheckHours), LicenseOfflineValidityEndingPeriodicNotifierService.GetNextCheckDelay([end], Days, Now));
    }

    [Fact]
    public async Task AConnectedClientIsNotifiedOncePerConfiguredDayAndNotForFloatingLeases()
    {
        var resolver = new FakeResolverProvider(
            Groups.Make("assigned", LicenseType.Assigned, updateDate: Now.AddDays(2)),
            Groups.Make("floating", LicenseType.Floating, leaseToken: "t", updateDate: Now.AddHours(2)));
        var configuration = new LicensingServiceConfiguration(NullLogger<LicensingServiceConfiguration>.Instance,
            new FakeServicesConfiguration(new() { ["offlineValidityEndingNotificationIntervalDays"] = "1,7,3" }));
        var hub = new NotificationHub(NullLogger<NotificationHub>.Instance);
        var client = new RecordingPipeHandler();
        hub.ConnectClient(this, client);
        using var notifier = new LicenseOfflineValidityEndingPeriodicNotifierService(NullLogger<LicenseOfflineValidityEndingPeriodicNotifierService>.Instance,
            configuration, resolver, hub, () => Now);

        notifier.Start();
        await WaitFor(() => client.Messages.Count > 0);
        resolver.RaiseResolverChanged(); // checks again: the 3-day notice is not repeated
        await Task.Delay(500);

        var notification = System.Text.Json.JsonDocument.Parse(client.Messages.Single()).RootElement;
        Assert.Equal(("LicenseOfflineValidityEndingNotification", "assigned", "2026-12-16T12:00:00.0000000Z"),
            (notification.GetProperty("MessageType").GetString(), notification.GetProperty("EntitlementGroupId").GetString(), notification.GetProperty("OfflineValidityEndDate").GetString()));
    }

    static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
    }
}
