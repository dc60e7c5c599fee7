using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using Calendar = Ical.Net.Calendar;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Synchronizers.CalDav;

/// <summary>
/// Writes and reads the VTODO form of tasks (RFC 5545), on Ical.Net.
/// </summary>
public static class TaskIcsBuilder
{
    private const string ProductId = "-//Seldevex Mail//Calendar//EN";
    private const string SortOrderProperty = "X-APPLE-SORT-ORDER";

    /// <summary>
    /// A complete VCALENDAR holding one VTODO built from <paramref name="content"/>, stamped <paramref name="nowUtc"/>.
    /// </summary>
    public static string BuildTodo(CalDavTodoContent content, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(content);

        // DateTime.SpecifyKind only relabels the kind and does not convert, so nowUtc and the
        // other timestamps must already be UTC values.
        var todo = new Todo
        {
            Uid = content.Uid,
            DtStamp = new CalDateTime(DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc), "UTC"),
            Summary = content.Title ?? string.Empty,
            Status = content.IsCompleted ? "COMPLETED" : "NEEDS-ACTION"
        };

        // CREATED is written only when the caller knows it, so a new task without a creation time
        // gets none.
        if (content.CreatedAtUtc is { } created)
            todo.Created = new CalDateTime(DateTime.SpecifyKind(created, DateTimeKind.Utc), "UTC");

        if (content.IsCompleted)
        {
            // A completed task with no known completion time is stamped with nowUtc.
            todo.Completed = new CalDateTime(DateTime.SpecifyKind(content.CompletedAtUtc ?? nowUtc, DateTimeKind.Utc), "UTC");
            todo.PercentComplete = 100;
        }

        if (!string.IsNullOrWhiteSpace(content.ParentUid))
            todo.RelatedComponents.Add(content.ParentUid);

        // A step carries only UID, stamp, summary, status, completion and parent; every field
        // below is written for tasks only.
        if (!content.IsStep)
        {
            if (!string.IsNullOrEmpty(content.Notes))
                todo.Description = content.Notes;

            // DateOnly makes start and due date-only values, so any time of day in the input is
            // dropped.
            if (content.StartDate is { } start)
                todo.DtStart = new CalDateTime(DateOnly.FromDateTime(start));

            if (content.DueDate is { } due)
                todo.Due = new CalDateTime(DateOnly.FromDateTime(due));

            // TaskPriority.None leaves PRIORITY out instead of writing 0.
            if (content.Priority != TaskPriority.None)
                todo.Priority = ToIcsPriority(content.Priority);

            foreach (var category in content.Categories ?? Array.Empty<string>())
            {
                // Blank categories are skipped and the rest trimmed, so "  Work " is written as
                // "Work".
                if (!string.IsNullOrWhiteSpace(category))
                    todo.Categories.Add(category.Trim());
            }

            if (!string.IsNullOrWhiteSpace(content.RecurrenceRule))
                todo.RecurrenceRule = new RecurrenceRule(content.RecurrenceRule);

            // The reminder becomes one DISPLAY alarm with an absolute trigger whose text is the
            // task title.
            if (content.ReminderUtc is { } reminder)
            {
                var trigger = new Trigger { DateTime = new CalDateTime(DateTime.SpecifyKind(reminder, DateTimeKind.Utc), "UTC") };
                // An absolute trigger must say so (VALUE=DATE-TIME), or the serializer writes it empty.
                trigger.Parameters.Set("VALUE", "DATE-TIME");
                todo.Alarms.Add(new Alarm
                {
                    Action = AlarmAction.Display,
                    Description = content.Title ?? string.Empty,
                    Trigger = trigger
                });
            }
        }

        var calendar = new Calendar { ProductId = ProductId };
        calendar.Todos.Add(todo);
        return new CalendarSerializer().SerializeToString(calendar);
    }

    /// <summary>
    /// Every VTODO of the text; unreadable text gives an empty list.
    /// </summary>
    public static List<CalDavTodo> ParseTodos(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return new List<CalDavTodo>();

        Calendar calendar;
        try
        {
            // Any exception from Calendar.Load is treated as unreadable text.
            calendar = Calendar.Load(content);
        }
        catch (Exception)
        {
            return new List<CalDavTodo>();
        }

        // VTODOs without a UID are dropped, because each result is keyed by its UID.
        return (calendar?.Todos ?? Enumerable.Empty<Todo>()).Where(todo => !string.IsNullOrWhiteSpace(todo.Uid)).Select(ToTodo).ToList();
    }

    /// <summary>
    /// The VTODO of the text that is no RECURRENCE-ID override (the first VTODO when all are), or null (002).
    /// </summary>
    public static CalDavTodo? ParseMasterTodo(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return null;

        Calendar calendar;
        try
        {
            calendar = Calendar.Load(content);
        }
        catch (Exception)
        {
            return null;
        }

        var todos = (calendar?.Todos ?? Enumerable.Empty<Todo>()).Where(todo => !string.IsNullOrWhiteSpace(todo.Uid)).ToList();
        // With a master and two overrides the master is chosen; with only overrides, the first one
        // is returned.
        var master = todos.FirstOrDefault(todo => todo.RecurrenceId is null) ?? todos.FirstOrDefault();
        return master is null ? null : ToTodo(master);
    }

    /// <summary>
    /// Folds a content line at 75 octets (RFC 5545 3.1): CRLF followed by one space, never inside a UTF-8 sequence.
    /// </summary>
    public static string FoldLine(string line)
    {
        // Lines of 75 octets or fewer come back unchanged, and null comes back as an empty string.
        if (string.IsNullOrEmpty(line) || Encoding.UTF8.GetByteCount(line) <= 75)
            return line ?? string.Empty;

        var output = new StringBuilder();
        var octets = 0;
        var limit = 75;

        for (var index = 0; index < line.Length; index++)
        {
            // A surrogate pair is measured and copied as one 4-byte unit so it is never split
            // across a fold; a high surrogate at the very end counts alone.
            var length = char.IsHighSurrogate(line[index]) && index + 1 < line.Length ? 2 : 1;
            var size = Encoding.UTF8.GetByteCount(line.AsSpan(index, length));

            // For example, 74 ASCII characters followed by "é" (2 bytes) make 76 octets, so the
            // fold goes before the "é".
            if (octets + size > limit)
            {
                output.Append("\r\n ");
                octets = 0;
                // The leading space of a continuation line counts towards its 75 octets.
                limit = 74;
            }

            output.Append(line, index, length);
            octets += size;
            // Skips the low surrogate that was already appended with its high surrogate.
            index += length - 1;
        }

        return output.ToString();
    }

    /// <summary>
    /// Escapes TEXT values (RFC 5545 3.3.11): backslash, semicolon, comma and line breaks.
    /// </summary>
    public static string EscapeText(string text)
        => (text ?? string.Empty)
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace(";", "\\;", StringComparison.Ordinal)
            .Replace(",", "\\,", StringComparison.Ordinal)
            .Replace("\r\n", "\\n", StringComparison.Ordinal)
            .Replace("\n", "\\n", StringComparison.Ordinal)
            .Replace("\r", "\\n", StringComparison.Ordinal);

    private static CalDavTodo ToTodo(Todo todo)
    {
        // Either STATUS:COMPLETED or a COMPLETED timestamp marks the task done, so servers that
        // set only one still read as completed.
        var isCompleted = string.Equals(todo.Status, "COMPLETED", StringComparison.OrdinalIgnoreCase) || todo.Completed is not null;

        return new CalDavTodo
        {
            Uid = todo.Uid.Trim(),
            ParentUid = todo.RelatedComponents.FirstOrDefault(related => !string.IsNullOrWhiteSpace(related))?.Trim(),
            Summary = todo.Summary,
            Description = todo.Description,
            Status = todo.Status,
            DueDate = todo.Due?.Value.Date,
            StartDate = todo.DtStart?.Value.Date,
            IsCompleted = isCompleted,
            CompletedUtc = todo.Completed?.AsUtc,
            CreatedUtc = todo.Created?.AsUtc,
            DtStampUtc = todo.DtStamp?.AsUtc,
            ReminderUtc = ReminderOf(todo),
            Categories = todo.Categories.Where(category => !string.IsNullOrWhiteSpace(category)).Select(category => category.Trim()).ToList(),
            RecurrenceRule = todo.RecurrenceRules.FirstOrDefault()?.ToString(),
            PriorityLevel = FromIcsPriority(todo.Priority),
            SortOrder = long.TryParse(todo.Properties.Get<string>(SortOrderProperty), NumberStyles.Integer, CultureInfo.InvariantCulture, out var order) ? order : null
        };
    }

    private static DateTime? ReminderOf(Todo todo)
    {
        // The first alarm that yields a time wins; alarms with no trigger or no usable anchor are
        // skipped.
        foreach (var alarm in todo.Alarms)
        {
            var trigger = alarm.Trigger;
            if (trigger is null)
                continue;

            if (trigger.DateTime is { } absolute)
                return absolute.AsUtc;

            // A relative trigger counts from the due date, or from the start when it says so.
            var anchor = string.Equals(trigger.Related, TriggerRelation.End, StringComparison.OrdinalIgnoreCase) ? todo.Due ?? todo.DtStart : todo.DtStart ?? todo.Due;
            // With RELATED=END the anchor is the due date, falling back to the start; otherwise it
            // is the start, falling back to the due date. For example, a trigger of -PT15M on a
            // due time of 10:00 gives 09:45.
            if (anchor is not null && trigger.Duration is { } offset)
                return new CalDateTime(anchor.Value, anchor.TzId).Add(offset).AsUtc;
        }

        return null;
    }

    /// <summary>
    /// RFC 5545 3.8.1.9: 1-4 high, 5 medium, 6-9 low, 0 undefined.
    /// </summary>
    private static TaskPriority FromIcsPriority(int priority) => priority switch
    {
        >= 1 and <= 4 => TaskPriority.High,
        5 => TaskPriority.Medium,
        >= 6 and <= 9 => TaskPriority.Low,
        _ => TaskPriority.None
    };

    private static int ToIcsPriority(TaskPriority priority) => priority switch
    {
        TaskPriority.High => 1,
        TaskPriority.Medium => 5,
        TaskPriority.Low => 9,
        _ => 0
    };
}
