/*
 * Tests how the next occurrence of a recurring CalDAV task is found from DTSTART and RRULE lines
 * and an anchor time, including finished, time-zoned and unparsable rules.
 */
using Seldevex.Core.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Core.Tests;

public class TaskRecurrenceTests
{
    [Fact]
    public void Next_occurrence_is_the_first_start_strictly_after_the_anchor()
    {
        // DTSTART is a Monday, and the anchor is the Thursday occurrence at 09:00 in that same
        // week. Because the result must lie strictly after the anchor, that Thursday is skipped
        // and the next Monday is returned.
        var next = TaskRecurrence.FindNextOccurrence([], "DTSTART:20260105T090000", ["RRULE:FREQ=WEEKLY;BYDAY=MO,TH"], new DateTime(2026, 1, 8, 9, 0, 0));

        Assert.Equal(new DateTime(2026, 1, 12, 9, 0, 0), next);
    }

    /// <summary>
    /// COUNT=3 from the first day gives three daily occurrences, the last of which is the anchor,
    /// so nothing lies strictly after it.
    /// </summary>
    [Fact]
    public void A_finished_rule_has_no_next_occurrence()
        => Assert.Null(TaskRecurrence.FindNextOccurrence([], "DTSTART;VALUE=DATE:20260101", ["RRULE:FREQ=DAILY;COUNT=3"], new DateTime(2026, 1, 3)));

    [Fact]
    public void An_unknown_time_zone_is_evaluated_in_floating_time()
    {
        // Nowhere/Unknown is not a known zone, so the start is taken as wall-clock time, and the
        // next daily start is one day after the anchor at 08:00.
        var next = TaskRecurrence.FindNextOccurrence([], "DTSTART;TZID=Nowhere/Unknown:20260101T080000", ["RRULE:FREQ=DAILY"], new DateTime(2026, 1, 1, 8, 0, 0));

        Assert.Equal(new DateTime(2026, 1, 2, 8, 0, 0), next);
    }

    /// <summary>
    /// FREQ=SOMETIMES cannot be parsed, and the result is null rather than an exception.
    /// </summary>
    [Fact]
    public void An_unreadable_rule_gives_no_occurrence()
        => Assert.Null(TaskRecurrence.FindNextOccurrence([], "DTSTART:20260101T080000", ["RRULE:FREQ=SOMETIMES"], new DateTime(2026, 1, 1)));
}
