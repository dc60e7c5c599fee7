using System.Globalization;

using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// The only place that turns an abstract <see cref="AssistantRef"/> into a concrete time. The model
/// produces the structure; this produces the numbers.
/// </summary>
public static class TimeResolver
{
    /// <summary>
    /// Pinning everything to 15 minutes is what stopped a slot of "30 minutes at 10:03" — which nobody
    /// typed and nobody should have to.
    /// </summary>
    private static readonly TimeSpan Step = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Reads a wall-clock date or date and time; the result carries no kind.
    /// </summary>
    public static DateTime? Parse(string? wall)
    {
        if (string.IsNullOrWhiteSpace(wall))
            return null;

        if (DateTime.TryParse(
                wall,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal,
                out var dt))
            return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);

        // Text holding only a date resolves to midnight of that date.
        return DateOnly.TryParse(wall, CultureInfo.InvariantCulture, out var d) ? d.ToDateTime(TimeOnly.MinValue) : null;
    }

    public static ResolvedTime Resolve(AssistantRef r, IAgentClock clock)
    {
        AssistantTime? t = r.Time;
        if (t is null)
            return ResolvedTime.Empty;

        DateTime? start = Parse(t.Start);
        DateTime? end = Parse(t.End);
        var assumed = (t.Assumed ?? []).ToList();

        // A range from midnight to midnight with no time part typed is a whole day.
        bool allDay = t.AllDay || (start is { TimeOfDay.Ticks: 0 } && end is { TimeOfDay.Ticks: 0 } && t.Start?.Contains('T') != true);
        if (start is { } dtStart && end is { } dtEnd && dtEnd < dtStart)
        {
            // A range that runs backwards is corrected, not carried forward.
            end = allDay ? dtStart.Date.AddDays(1) : dtStart.AddHours(1);
            assumed.Add("end");
        }

        // A point with no end gets a one-hour span.
        if (start is { } s0 && end is null && !allDay && r.By == "point")
        {
            // The one-hour default applies only to a point with a start, never to an all-day
            // reference.
            end = s0.AddHours(1);
            if (!assumed.Contains("duration"))
                assumed.Add("duration");
        }

        bool needsClarification = t.Vague is not null && start is null;

        // "Tomorrow morning" is a day and a rough time of day: a start at midnight with a part of day,
        // or a vague time with no start at all, is pinned to that part of the day and marked assumed.
        if (needsClarification || (t.PartOfDay is not null && start is { TimeOfDay.Ticks: 0 } && !t.AllDay))
        {
            DateTime day = (start ?? clock.LocalNow).Date;
            // The part of day takes precedence over the vague text. An unknown concept leaves the
            // time unresolved, and clarification stays needed.
            if (PartOfDay(t.PartOfDay ?? t.Vague ?? "", clock) is { } resolved)
            {
                start = day.Add(resolved.ToTimeSpan());
                // A rough time of day already passed today moves to tomorrow, unless the reference
                // looks to the past.
                if (start < clock.LocalNow && t.Dir != "past")
                    start = start.Value.AddDays(1);

                end = start.Value.AddHours(1);
                assumed.Add("time");
                needsClarification = false;
            }
        }

        string? tz = null;
        if (!string.IsNullOrEmpty(t.TzOrCity))
            try
            {
                tz = TimeZoneInfo.FindSystemTimeZoneById(t.TzOrCity).Id;
            }
            catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
            {
                // A named city we cannot map leaves the zone unset.
            }

        return new ResolvedTime(
            Start: start,
            End: end,
            AllDay: allDay,
            Assumed: assumed,
            TimeZoneId: tz,
            Vague: needsClarification,
            Recurrence: t.Recurrence);
    }

    /// <summary>
    /// "Morning" is not noon: it is the start of the user's working day. "Evening" is its end, six by
    /// default.
    /// </summary>
    public static TimeOnly? PartOfDay(string concept, IAgentClock clock)
    {
        TimeOnly workStart = clock.WorkDayStart ?? new TimeOnly(9, 0);
        TimeOnly workEnd = clock.WorkDayEnd ?? new TimeOnly(18, 0);
        var noon = new TimeOnly(12, 0);

        return concept switch
        {
            "morning" => workStart,
            "noon" or "midday" or "lunch" => noon,
            "afternoon" => noon.AddHours(2),
            "evening" => workEnd,
            "night" => workEnd.AddHours(3),
            "soon" or "now" => TimeOnly.FromDateTime(RoundUp(clock.LocalNow.AddMinutes(30))),
            _ => null
        };
    }

    /// <summary>
    /// The first free gap long enough for what we mean to write, or none at all.
    ///
    /// It is told the working hours rather than left to assume them.
    /// </summary>
    public static DateTime? FindFreeSlot(SlotRequest request, IEnumerable<AgentBusyInterval> busy, DateTime now, TimeOnly? workDayStart, TimeOnly? workDayEnd)
    {
        TimeSpan needed = TimeSpan.FromMinutes(request.Minutes);
        if (needed <= TimeSpan.Zero || request.To < request.From)
            return null;

        // Possibly overlapping: the gap walk below must hold.
        var merged = busy.Where(b => b.End > b.Start).OrderBy(b => b.Start).ToList();

        DateOnly firstDay = DateOnly.FromDateTime(request.From);
        DateOnly lastDay = DateOnly.FromDateTime(request.To);
        // Both end days are included, so a request running from Monday to Wednesday covers three
        // days.
        IEnumerable<DateOnly> days = Enumerable.Range(0, lastDay.DayNumber - firstDay.DayNumber + 1).Select(firstDay.AddDays);
        if (request.Latest)
            days = days.Reverse();

        // Working hours count only when both bounds are given and the end falls after the start.
        // Otherwise the window is 08:00 to 20:00.
        bool hasWork = workDayStart is { } ws && workDayEnd is { } we && we > ws;
        // A time typed on From or To overrides the working-hours bounds.
        TimeOnly windowStart = request.From.TimeOfDay != TimeSpan.Zero
            ? TimeOnly.FromTimeSpan(request.From.TimeOfDay)
            : hasWork && request.WithinWorkingHours ? workDayStart!.Value : hasWork ? workDayStart!.Value : new TimeOnly(8, 0);
        TimeOnly windowEnd = request.To.TimeOfDay != TimeSpan.Zero
            ? TimeOnly.FromTimeSpan(request.To.TimeOfDay)
            : hasWork ? workDayEnd!.Value : new TimeOnly(20, 0);

        foreach (DateOnly day in days)
        {
            DateTime cursor = day.ToDateTime(windowStart);
            // A window that wraps past midnight ends at midnight.
            DateTime limit = windowEnd <= windowStart ? day.AddDays(1).ToDateTime(TimeOnly.MinValue) : day.ToDateTime(windowEnd);

            // On the current day the search cannot start in the past. A "now" of 14:07 begins the
            // search at 14:15.
            if (cursor < now)
                cursor = RoundUp(now);

            // A window that is shorter than needed is skipped before any gaps are computed.
            if (limit - cursor < needed)
                continue;

            // With Latest, the gaps are walked from last to first, so the latest gap that fits
            // wins. Otherwise they are walked in order and the earliest wins. The gap list is
            // built fresh for each day's window.
            foreach (var (gapStart, gapEnd) in Gaps(cursor, limit, merged).ToList().AsEnumerable().Reverse().Where(_ => request.Latest).Concat(Gaps(cursor, limit, merged).ToList().Where(_ => !request.Latest)))
            {
                // The latest slot is rounded down from the gap's end and the earliest rounded up
                // from its start, so both stay on the step.
                DateTime slotStart = request.Latest ? RoundDown(gapEnd - needed) : RoundUp(gapStart);
                // Rounding to the 15-minute step can push a slot past its gap. A gap from 10:05 to
                // 10:35 needing 30 minutes rounds up to 10:15, ending at 10:45, so it is rejected
                // and the next gap is tried.
                if (slotStart >= gapStart && slotStart + needed <= gapEnd)
                    return slotStart;
            }
        }

        return null;
    }

    /// <summary>
    /// The gaps left after removing each busy interval from the window. Busy intervals arrive sorted
    /// and possibly overlapping; an overlap only ever shortens a gap, never hides one.
    /// </summary>
    private static IEnumerable<(DateTime, DateTime)> Gaps(DateTime from, DateTime to, List<AgentBusyInterval> busy)
    {
        DateTime cursor = from;
        foreach (AgentBusyInterval b in busy)
        {
            // Intervals that ended before the cursor are skipped. Sorting by start is what lets
            // the loop break at the first one starting after the window.
            if (b.End <= cursor)
                continue;
            if (b.Start >= to)
                break;

            if (b.Start > cursor)
                yield return (cursor, b.Start);

            // The cursor only moves forward. A busy interval nested inside an earlier, longer one
            // never pulls it back.
            if (b.End > cursor)
                cursor = b.End;
        }

        if (cursor < to)
            yield return (cursor, to);
    }

    /// <summary>
    /// This is ceiling division on ticks: 10:03 becomes 10:15, while 10:15 stays 10:15.
    /// </summary>
    public static DateTime RoundUp(DateTime value) => new DateTime(((value.Ticks + Step.Ticks - 1) / Step.Ticks) * Step.Ticks, value.Kind);

    public static DateTime RoundDown(DateTime value) => new DateTime((value.Ticks / Step.Ticks) * Step.Ticks, value.Kind);
}
