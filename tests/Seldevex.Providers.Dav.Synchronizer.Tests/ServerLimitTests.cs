using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Providers.Dav.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

public sealed class ServerLimitTests
{
    private static string Event(int attendees, int padding = 0)
        => "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:x\r\nSUMMARY:" + new string('a', padding) + "\r\n"
           + string.Concat(Enumerable.Range(0, attendees).Select(index => $"ATTENDEE:mailto:p{index}@example.test\r\n"))
           + "BEGIN:VALARM\r\nATTENDEE:mailto:alarm@example.test\r\nEND:VALARM\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

    [Fact]
    public void EnsureWithinServerLimits_refuses_what_the_calendar_publishes_it_cannot_take()
    {
        var tooLarge = Assert.Throws<DavRequestException>(() =>
            CalDavSynchronizationEngine.EnsureWithinServerLimits(new CalDavCalendarState { MaxResourceSize = 200 }, Event(1, 300), null));
        Assert.Equal((403, Translator.DavError_ResourceTooLarge), (tooLarge.StatusCode, tooLarge.Message));

        // Attendees of an alarm don't count, and an object already over the limit may stay as large as it was.
        var limit = new CalDavCalendarState { MaxAttendeesPerInstance = 2 };
        CalDavSynchronizationEngine.EnsureWithinServerLimits(limit, Event(2), null);
        CalDavSynchronizationEngine.EnsureWithinServerLimits(limit, Event(3), Event(3));
        Assert.Equal(Translator.DavError_TooManyAttendees,
            Assert.Throws<DavRequestException>(() => CalDavSynchronizationEngine.EnsureWithinServerLimits(limit, Event(4), Event(3))).Message);

        // Only growth counts against the quota.
        var quota = new CalDavCalendarState { QuotaAvailableBytes = 10 };
        CalDavSynchronizationEngine.EnsureWithinServerLimits(quota, Event(0, 5), Event(0, 500));
        Assert.Equal(507, Assert.Throws<DavRequestException>(() => CalDavSynchronizationEngine.EnsureWithinServerLimits(quota, Event(0, 50), Event(0))).StatusCode);
    }
}
