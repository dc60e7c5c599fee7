/*
 * Decides which of an item's reminders the calendar server can hold and which stay on the device,
 * then merges the reminders the server reports with the stored ones. Split filters with
 * CanServerStore and applies the reminder cap. Reconcile merges the server reminders with the
 * device-only ones from Split. SameReminder matches reminders by duration and type, and
 * HaveSameReminders decides whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

public sealed record ReminderSplit(List<Reminder> Server, List<Reminder> Device);

public static class ReminderSyncPlan
{
    public static ReminderSplit Split(IEnumerable<Reminder> reminders, CalendarCapabilities capabilities)
    {
        ArgumentNullException.ThrowIfNull(capabilities);

        var normalized = (reminders ?? []).Where(reminder => reminder != null).ToList();
        // Reminders nearest the start win. At equal distance, the one before the start (positive
        // duration) comes ahead of the one after it.
        var priority = normalized
            .Where(reminder => CanServerStore(reminder, capabilities))
            .OrderBy(reminder => Math.Abs(reminder.DurationInSeconds))
            .ThenByDescending(reminder => reminder.DurationInSeconds)
            .ThenBy(reminder => reminder.ReminderType)
            .ToList();

        // A missing or non-positive cap keeps every storable reminder in the server list.
        var server = capabilities.MaxReminders is > 0
            ? priority.Take(capabilities.MaxReminders.Value).ToList()
            : priority;
        var device = normalized.Where(reminder => !server.Contains(reminder)).ToList();

        return new ReminderSplit(server, device);
    }

    public static bool CanServerStore(Reminder reminder, CalendarCapabilities capabilities)
    {
        if (!capabilities.SupportsReminders)
        {
            return false;
        }

        if (reminder.ReminderType == CalendarItemReminderType.Email && !capabilities.SupportsEmailReminder)
        {
            return false;
        }

        // A negative duration means the reminder fires after the start.
        if (reminder.DurationInSeconds < 0 && !capabilities.SupportsReminderAfterStart)
        {
            return false;
        }

        // Integer division truncates, so 3659 seconds counts as 60 minutes. A null maximum means
        // no limit.
        return capabilities.MaxReminderOffsetMinutes is not int maximum
               || reminder.DurationInSeconds / 60 <= maximum;
    }

    /// <returns>
    /// The reconciled reminders, or null when they match the stored reminders.
    /// </returns>
    public static List<Reminder>? Reconcile(IReadOnlyCollection<Reminder>? storedReminders,
                                            IReadOnlyCollection<Reminder>? serverReminders,
                                            CalendarCapabilities capabilities,
                                            Guid calendarItemId)
    {
        var normalized = storedReminders?.ToList() ?? [];
        var split = Split(normalized, capabilities);
        var currentSource = normalized;
        // Server reminders come first, so when a device-only stored reminder duplicates one, the
        // server's copy is kept.
        var observedSource = (serverReminders ?? Array.Empty<Reminder>()).Concat(split.Device);
        var merged = new List<Reminder>();

        foreach (var reminder in observedSource)
        {
            if (merged.Any(existing => SameReminder(existing, reminder)))
            {
                continue;
            }

            // A matching stored reminder keeps its id. Otherwise the server's id is kept, or a new
            // one is issued when that id is empty.
            var currentReminder = currentSource.FirstOrDefault(existing => SameReminder(existing, reminder));
            merged.Add(new Reminder
            {
                Id = currentReminder?.Id ?? (reminder.Id == Guid.Empty ? Guid.NewGuid() : reminder.Id),
                CalendarItemId = calendarItemId,
                DurationInSeconds = reminder.DurationInSeconds,
                ReminderType = reminder.ReminderType
            });
        }

        // Compares only distinct duration and type pairs, so order or duplicates alone never count
        // as a change and yield null.
        return HaveSameReminders(normalized, merged) ? null : merged;
    }

    public static bool SameReminder(Reminder left, Reminder right)
        => left.DurationInSeconds == right.DurationInSeconds && left.ReminderType == right.ReminderType;

    public static bool HaveSameReminders(IReadOnlyCollection<Reminder> left, IReadOnlyCollection<Reminder> right)
    {
        return Normalize(left).SequenceEqual(Normalize(right));
    }

    internal static IEnumerable<(long DurationInSeconds, CalendarItemReminderType ReminderType)> Normalize(IEnumerable<Reminder> reminders)
        => reminders.Select(reminder => (reminder.DurationInSeconds, reminder.ReminderType))
                    .Distinct()
                    .OrderBy(key => key);
}
