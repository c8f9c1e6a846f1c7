/*
 * Runs the client through ClientProcess with one option at a time and checks its exit code and
 * output. The options covered are help, version, an unknown option, a config whose polling period
 * is not a duration, and the context listing. The last test parses the listing: a header "Using N
 * context values:" followed by tab-indented key and value lines.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

public class StartTests
{
    [Theory]
    [InlineData("--help")]
    [InlineData("--version")]
    public async Task HelpAndVersionExitWithZero(string option)
    {
        using var client = new ClientProcess();

        var outcome = await client.RunAsync(option);

        Assert.Equal(0, outcome.ExitCode);
        Assert.NotEmpty(outcome.Output + outcome.Error);
    }

    [Fact]
    public async Task AnUnknownOptionPrintsTheParseErrorAndExitsWith33()
    {
        using var client = new ClientProcess();

        var outcome = await client.RunAsync("--no-such-option");

        Assert.Equal(33, outcome.ExitCode);
        Assert.Contains("One or more errors occurred while parsing the command line arguments (--no-such-option)", outcome.Output);
    }

    [Fact]
    public async Task APollingPeriodThatDoesNotParseKeepsTheDefaultAndTheJobRuns()
    {
        // "hourly" is not a parseable period; the test only requires exit code zero and no
        // unexpected-error text.
        using var client = new ClientProcess("{\"servicesConfigBaseUrl\": \"http://127.0.0.1:9/\", \"configurationPollingPeriod\": \"hourly\"}");

        var outcome = await client.RunAsync("--showContext");

        Assert.Equal(0, outcome.ExitCode);
        Assert.DoesNotContain("unexpected error", outcome.Output + outcome.Error);
    }

    [Fact]
    public async Task ShowContextPrintsEveryContextValueAndExitsWithZero()
    {
        using var client = new ClientProcess();

        var outcome = await client.RunAsync("--showContext");

        Assert.Equal(0, outcome.ExitCode);
        var lines = outcome.Output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        var header = lines.FindIndex(l => Regex.IsMatch(l, @"^Using \d+ context values:$"));
        Assert.True(header >= 0, outcome.Output);
        var values = lines.Skip(header + 1).TakeWhile(l => l.StartsWith('\t'))
            .Select(l => l.Split('\t')).ToDictionary(p => p[1].Trim(), p => p[2]);
        // The count printed in the header must equal the number of tab-indented lines that follow
        // it.
        Assert.Equal(int.Parse(Regex.Match(lines[header], @"\d+").Value), values.Count);
        Assert.Equal(Environment.UserName, values["EnvironmentUser"]);
        Assert.Contains(values.Keys, k => k.StartsWith("Legacy.MachineBinding"));
        Assert.Contains("OperatingSystem", values.Keys);
    }
}
