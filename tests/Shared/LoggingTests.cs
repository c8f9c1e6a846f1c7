/*
 * Checks Log4NetProviderBuilder in two ways. A factory built with a rolling file and a minimum
 * level writes only messages at or above that level, tagged with their category. TryLoadConfig
 * returns false for a missing or unsuitable config file. Each builder gets a fresh repository name
 * from a Guid so that the tests' configurations stay apart.
 */
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Logging.Log4Net;
using Xunit;

namespace Quabevia.Licensing.Tests.Shared;

public class LoggingTests
{
    [Fact]
    public void RollingFileReceivesMessagesAtOrAboveTheChosenLevel()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(dir, "client.log");
        var factory = new Log4NetProviderBuilder("repo-" + Guid.NewGuid())
            .WithRollingFile(path)
            .WithLevel(LogLevel.Warning)
            .ToLoggerFactory();

        var logger = factory.CreateLogger("Category");
        logger.LogInformation("info-message");
        logger.LogWarning("warning-message");
        logger.LogError("error-message");
        // The factory is disposed before the file is read so that all messages are written out.
        factory.Dispose();

        var text = File.ReadAllText(path);
        Assert.DoesNotContain("info-message", text);
        Assert.Contains("warning-message", text);
        Assert.Contains("error-message", text);
        Assert.Contains("[Category]", text);
    }

    [Fact]
    public void TryLoadConfigRefusesMissingAndBrokenFiles()
    {
        var builder = new Log4NetProviderBuilder("repo-" + Guid.NewGuid());
        var broken = Path.GetTempFileName();
        File.WriteAllText(broken, "<not-log4net/>");

        Assert.False(builder.TryLoadConfig(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config")));
        // This file exists but holds no log4net configuration.
        Assert.False(builder.TryLoadConfig(broken));
    }
}
