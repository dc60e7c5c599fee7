/*
 * Turns a calendar's default-alarm property value into alarm entries and copies those alarms into
 * events. ParseDefaultAlarms cuts the value into VALARM text blocks with SplitAlarms, wraps them
 * in a placeholder event so the iCalendar reader can parse their triggers, and pairs each block
 * with its parsed alarm. AddDefaultAlarms works on raw lines instead, inserting each stored
 * block's text just before END:VEVENT. Its output uses CRLF line endings and leaves out blank
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ical.Net;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

/// <summary>
/// Reads and writes the default alarms (CALDAV:default-alarm-vevent-datetime/-date) of a calendar.
/// </summary>
internal static class CalendarIcsBuilder
{
    /// <summary>
    /// The VALARMs of a default-alarm property value; empty for an empty or unreadable value.
    /// </summary>
    public static IReadOnlyList<CalDavDefaultAlarm> ParseDefaultAlarms(string value)
    {
        var blocks = SplitAlarms(value);
        if (blocks.Count == 0)
            return [];

        // The alarms are read inside a throwaway event so the iCalendar reader accepts them.
        Calendar calendar;
        try
        {
            calendar = Calendar.Load("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Seldevex//EN\r\nBEGIN:VEVENT\r\nUID:default-alarm\r\nDTSTAMP:20000101T000000Z\r\nDTSTART:20000101T000000Z\r\n"
                                     + string.Join("\r\n", blocks) + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
        }
        catch (Exception)
        {
            return [];
        }

        var alarms = calendar?.Events.FirstOrDefault()?.Alarms.ToList() ?? [];
        // Blocks and parsed alarms are matched by position. A block with no parsed counterpart, or
        // whose trigger has no duration, keeps its text but gets a null reminder.
        return blocks.Select((block, index) =>
        {
            var alarm = index < alarms.Count ? alarms[index] : null;
            var duration = alarm?.Trigger?.Duration;
            // The sign of the trigger is dropped. Example: TRIGGER:-PT15M gives 900 seconds, the
            // same as PT15M.
            var reminder = duration is null
                ? null
                : new CalDavEventReminder
                {
                    DurationInSeconds = Math.Abs(duration.Value.ToTimeSpanUnspecified().TotalSeconds),
                    ReminderType = string.Equals(alarm.Action, "EMAIL", StringComparison.OrdinalIgnoreCase)
                        ? CalendarItemReminderType.Email
                        : CalendarItemReminderType.Popup
                };
            return new CalDavDefaultAlarm(block, reminder);
        }).ToList();
    }

    /// <summary>
    /// Adds the alarms to every VEVENT of the object that has none.
    /// </summary>
    public static string AddDefaultAlarms(string icsContent, IReadOnlyList<CalDavDefaultAlarm> alarms)
    {
        if (string.IsNullOrEmpty(icsContent) || alarms is null || alarms.Count == 0)
            return icsContent;

        var output = new StringBuilder();
        var hasAlarm = false;
        foreach (var line in icsContent.Replace("\r\n", "\n").Split('\n'))
        {
            // The flag resets at each BEGIN:VEVENT, so each event is judged only by the VALARM
            // lines that follow its own start.
            if (line.Equals("BEGIN:VEVENT", StringComparison.OrdinalIgnoreCase))
                hasAlarm = false;
            else if (line.Equals("BEGIN:VALARM", StringComparison.OrdinalIgnoreCase))
                hasAlarm = true;
            else if (line.Equals("END:VEVENT", StringComparison.OrdinalIgnoreCase) && !hasAlarm)
            {
                // Each block is normalized to CRLF and trimmed before insertion, so it lands
                // directly above the END:VEVENT line appended next.
                foreach (var alarm in alarms)
                    output.Append(alarm.AlarmText.Replace("\r\n", "\n").Replace("\n", "\r\n").TrimEnd()).Append("\r\n");
            }

            // Blank lines are skipped, including the empty entry left after a final line break.
            if (line.Length > 0)
                output.Append(line).Append("\r\n");
        }

        return output.ToString();
    }

    private static List<string> SplitAlarms(string value)
    {
        var blocks = new List<string>();
        if (string.IsNullOrWhiteSpace(value))
            return blocks;

        StringBuilder current = null;
        // Lines outside BEGIN:VALARM…END:VALARM are ignored because current is null there. A block
        // with no END:VALARM is never added.
        foreach (var line in value.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Trim().Equals("BEGIN:VALARM", StringComparison.OrdinalIgnoreCase))
                current = new StringBuilder();

            current?.Append(line.TrimEnd()).Append("\r\n");

            if (current is not null && line.Trim().Equals("END:VALARM", StringComparison.OrdinalIgnoreCase))
            {
                blocks.Add(current.ToString().TrimEnd());
                current = null;
            }
        }

        return blocks;
    }
}
