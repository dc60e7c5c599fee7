/*
 * Pins down ReconnectBackoff. Delay picks a quick step by failed-attempt count, then keeps
 * doubling the last step up to a ceiling. Jitter spreads a delay randomly around its value, with a
 * floor.
 */
namespace Seldevex.PushRelay.Socket.Tests;

public sealed class ReconnectBackoffTests
{
    private static readonly TimeSpan[] Quick = [TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2)];

    [Theory]
    [InlineData(0, 5)]
    [InlineData(5, 240)]
    [InlineData(7, 900)]
    [InlineData(10_000, 900)]
    public void Quick_steps_then_doubling_up_to_the_ceiling(int failedAttempts, int seconds)
        => Assert.Equal(TimeSpan.FromSeconds(seconds), ReconnectBackoff.Delay(Quick, TimeSpan.FromMinutes(15), failedAttempts));

    [Fact]
    public void An_empty_schedule_uses_five_seconds_and_a_low_ceiling_keeps_the_last_quick_step()
    {
        Assert.Equal(TimeSpan.FromSeconds(5), ReconnectBackoff.Delay([], TimeSpan.FromMinutes(1), 0));
        // Here the ceiling (2 s) is below the last quick step (10 s), and the step is kept rather
        // than cut down.
        Assert.Equal(TimeSpan.FromSeconds(10), ReconnectBackoff.Delay([TimeSpan.FromSeconds(10)], TimeSpan.FromSeconds(2), 3));
    }

    [Fact]
    public void Jitter_stays_between_half_and_one_and_a_half_never_under_100_ms()
    {
        for (var i = 0; i < 500; i++)
        {
            var delay = ReconnectBackoff.Jitter(TimeSpan.FromSeconds(10));
            Assert.InRange(delay, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15));
            // A zero delay still comes back as at least 100 ms.
            Assert.True(ReconnectBackoff.Jitter(TimeSpan.Zero) >= TimeSpan.FromMilliseconds(100));
        }
    }
}
