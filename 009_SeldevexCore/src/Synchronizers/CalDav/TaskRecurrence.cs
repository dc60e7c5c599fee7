using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Evaluation;
using Serilog;

namespace Seldevex.Core.Synchronizers.CalDav;

/// <summary>
/// Evaluates RFC 5545 recurrence rules of CalDAV tasks.
/// </summary>
internal static class TaskRecurrence
{
    private static readonly ILogger Logger = Log.ForContext(typeof(TaskRecurrence));

    /// <summary>
    /// Matches a TZID parameter, quoted or up to the next ';' or ':', so the fallback can strip it
    /// and leave the times floating.
    /// </summary>
    private static readonly Regex TimeZoneParameter = new(
        @";TZID=(""[^""]*""|[^;:]*)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private const int MaximumOccurrences = 5000;

    /// <summary>
    /// Returns the first occurrence after <paramref name="anchorValue"/>.
    /// </summary>
    public static DateTime? FindNextOccurrence(
        IReadOnlyList<string> timeZoneLines,
        string dtStartLine,
        IReadOnlyList<string> recurrenceLines,
        DateTime anchorValue)
    {
        try
        {
            return Evaluate(timeZoneLines, dtStartLine, recurrenceLines, anchorValue);
        }
        catch (Exception exception)
        {
            Logger.Information(exception, "Could not evaluate a VTODO recurrence in its time zone; evaluating it in floating time");
        }

        // Second attempt drops the VTIMEZONE lines and every TZID, so a zone that cannot be
        // resolved no longer makes the whole evaluation fail.
        try
        {
            return Evaluate(
                Array.Empty<string>(),
                TimeZoneParameter.Replace(dtStartLine, string.Empty),
                recurrenceLines.Select(line => TimeZoneParameter.Replace(line, string.Empty)).ToList(),
                anchorValue);
        }
        catch (Exception exception)
        {
            // Both attempts failed; callers get null rather than an exception.
            Logger.Warning(exception, "Could not evaluate a VTODO recurrence");
            return null;
        }
    }

    private static DateTime? Evaluate(
        IReadOnlyList<string> timeZoneLines,
        string dtStartLine,
        IReadOnlyList<string> recurrenceLines,
        DateTime anchorValue)
    {
        var calendar = new StringBuilder()
            .Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\n")
            .Append("PRODID:").Append("-//Seldevex Mail//Calendar//EN").Append("\r\n");

        foreach (var timeZoneLine in timeZoneLines)
            calendar.Append(timeZoneLine).Append("\r\n");

        // The task is wrapped as a VEVENT with a fixed UID and DTSTAMP so the library can expand
        // its rule.
        calendar
            .Append("BEGIN:VEVENT\r\nUID:seldevex-task-recurrence\r\nDTSTAMP:20000101T000000Z\r\n")
            .Append(dtStartLine).Append("\r\n");

        foreach (var recurrenceLine in recurrenceLines)
            calendar.Append(recurrenceLine).Append("\r\n");

        calendar.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");

        var parsedCalendar = Ical.Net.Calendar.Load(calendar.ToString());
        var recurringEvent = parsedCalendar?.Events.FirstOrDefault();

        if (recurringEvent == null)
            throw new FormatException("The recurrence could not be read.");

        // Scans at most MaximumOccurrences starts in order and returns the first later than the
        // anchor; a rule whose 5000th start is still at or before the anchor yields null, as does
        // a finite rule that ends first.
        foreach (var occurrence in recurringEvent.GetOccurrences().Take(MaximumOccurrences))
        {
            var occurrenceStart = occurrence.Period.StartTime;

            // Strictly later: an occurrence equal to the anchor is skipped.
            if (occurrenceStart != null && occurrenceStart.Value > anchorValue)
                return occurrenceStart.Value;
        }

        return null;
    }
}
