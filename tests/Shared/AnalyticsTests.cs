/*
 * Checks three analytics pieces: BigQueryExporter's request format and opt-out filter, how
 * AnalyticConfiguration reads settings, and how AnalyticService sends events queued after its
 * replay. Export drives the exporter against an HttpListener that serves a single request and
 * collects its body, so a test sees exactly what one export posted, or nothing. The replay test
 * listens to one named ActivitySource and records the operation name of each stopped activity.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using OpenTelemetry;
using Quabevia.Licensing.Analytics;
using Quabevia.Licensing.Analytics.Exporters;
using Xunit;

namespace Quabevia.Licensing.Tests.Shared;

public class AnalyticsTests
{
    /// <summary>
    /// IsAnalyticsDisabled is fixed at false so only the opt-out flag varies between tests.
    /// </summary>
    private class Settings(string url, bool optedOut) : IAnalyticConfiguration
    {
        public string BigQueryExportUrl => url;
        public bool IsAnalyticsDisabled => false;
        public bool IsOptedOut => optedOut;
    }

    private static (HttpListener listener, string url) Listen()
    {
        var port = Loopback.FreePort();
        var listener = new HttpListener();
        var url = $"http://127.0.0.1:{port}/events/";
        listener.Prefixes.Add(url);
        listener.Start();
        return (listener, url);
    }

    private static List<string> Export(bool optedOut, params string[] operations)
    {
        var (listener, url) = Listen();
        var bodies = new List<string>();
        // Serves one request only; an export that posts nothing leaves bodies empty.
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            bodies.Add(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
            context.Response.Close();
        });
        using var source = new ActivitySource("test");
        // Activities are created directly rather than started, each with a display name and one
        // tag whose value shows up in the posted JSON.
        var activities = operations.Select(name =>
        {
            var activity = new Activity(name);
            activity.DisplayName = name + "-display";
            activity.SetTag("answer", 42);
            return activity;
        }).ToArray();
        // The common fields hold machine=m1, and the exempt set holds "exempt", the operation name
        // of the one event still sent when opted out; the body itself shows display names.
        var exporter = new BigQueryExporter(NullLogger<BigQueryExporter>.Instance, new Settings(url, optedOut), new HttpClient(),
            new Dictionary<string, string> { ["machine"] = "m1" }, new HashSet<string>(), new HashSet<string> { "exempt" });

        var result = exporter.Export(new Batch<Activity>(activities, activities.Length));

        // The export reports success even when opt-out leaves nothing to send.
        Assert.Equal(ExportResult.Success, result);
        // When nothing is expected to be posted, a 1 second wait is enough; otherwise the test
        // allows up to 10 seconds for the post.
        serve.Wait(TimeSpan.FromSeconds(optedOut && !operations.Contains("exempt") ? 1 : 10));
        listener.Stop();
        return bodies;
    }

    [Fact]
    public void BatchIsPostedAsHeaderLineThenOneLinePerActivity()
    {
        var body = Assert.Single(Export(false, "first", "second"));

        // The first line holds the common fields, and each activity line has its display name as
        // type and its tags under msg.
        var lines = body.Split('\n');
        Assert.Equal("{\"common\":{\"machine\":\"m1\"}}", lines[0]);
        Assert.Equal("{\"type\":\"first-display\",\"msg\":{\"answer\":42}}", lines[1]);
        Assert.StartsWith("{\"type\":\"second-display\"", lines[2]);
    }

    [Fact]
    public void OptedOutSendsOnlyExemptEvents()
    {
        Assert.Empty(Export(true, "first"));
        // With an exempt activity in the batch a post still goes out, but it carries only that
        // activity.
        var body = Assert.Single(Export(true, "first", "exempt"));
        Assert.DoesNotContain("first-display", body);
        Assert.Contains("exempt-display", body);
    }

    [Fact]
    public void SettingsAreReadFromTheAnalyticsSectionOfASettingsFile()
    {
        var json = "{\"Analytics\":{\"IsDisabled\":true,\"OptOut\":true,\"BigQueryExportUrl\":\"http://127.0.0.1:9/events\"}}";
        // The keys IsDisabled, OptOut and BigQueryExportUrl under Analytics feed the three
        // properties.
        var settings = new AnalyticConfiguration(new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build());

        Assert.Equal((true, true, "http://127.0.0.1:9/events"), (settings.IsAnalyticsDisabled, settings.IsOptedOut, settings.BigQueryExportUrl));
    }

    private sealed class Ping() : AnalyticEventBase("analytics.tests.ping");

    [Fact]
    public void AnEventQueuedAfterTheReplayIsSent()
    {
        var stopped = new ConcurrentQueue<string>();
        using var listener = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "analytics.tests",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = activity => stopped.Enqueue(activity.OperationName),
        };
        ActivitySource.AddActivityListener(listener);
        // The source name matches the listener filter above, so the service's activities are
        // recorded.
        using var service = new AnalyticService(null, "analytics.tests");

        // The first recorded activity replays the queue.
        AnalyticService.StartActivity("first")?.Dispose();
        // The replay has already run, so this event is expected to go out at once, and its
        // activity has stopped by the time the next line checks.
        AnalyticService.SendEventAfterInitialization(() => new Ping());

        Assert.Contains("analytics.tests.ping", stopped);
    }
}
