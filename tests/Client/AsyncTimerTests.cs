/*
 * Checks that a timer whose handler throws on its first run ends in the Stopped state, and that
 * calling Start again runs the handler a second time.
 */
using Quabevia.Licensing.Client.Services;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

public class AsyncTimerTests
{
    [Fact]
    public async Task ATimerWhoseHandlerThrewIsStoppedAndStartsAgain()
    {
        var runs = 0;
        using var timer = new AsyncTimer(_ => Interlocked.Increment(ref runs) == 1
            ? throw new InvalidOperationException("first run fails")
            : Task.FromResult(AsyncTimer.Never));

        timer.Start();
        // Polls every 50 ms for up to 5 s.
        for (var i = 0; i < 100 && timer.State != AsyncTimer.TimerState.Stopped; i++)
            await Task.Delay(50);
        Assert.Equal(AsyncTimer.TimerState.Stopped, timer.State);

        timer.Start();
        for (var i = 0; i < 100 && runs < 2; i++)
            await Task.Delay(50);
        Assert.Equal(2, runs);
    }
}
