using System;
using Seldevex.Core.Domain.Entities.Calendar;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Immutable description of one reminder that is due to be shown as a notification.
/// </summary>
public sealed class CalendarReminderNotificationRequest
{
    /// <summary>
    /// Key identifying this reminder.
    /// </summary>
    public string ReminderKey { get; init; } = string.Empty;

    /// <summary>
    /// The event instance the reminder belongs to.
    /// </summary>
    public CalendarItem CalendarItem { get; init; }

    /// <summary>
    /// Reminder lead time in seconds.
    /// </summary>
    public long ReminderDurationInSeconds { get; init; }

    /// <summary>
    /// The date-time that caused this reminder to become eligible.
    /// </summary>
    public DateTime TriggerLocal { get; init; }
}
