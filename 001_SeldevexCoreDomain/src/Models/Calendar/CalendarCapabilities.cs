/*
 * Flags and limits for a calendar's reminders; null maximums mean no limit is given.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public sealed class CalendarCapabilities
{
    public bool SupportsReminders { get; init; }
    public bool SupportsEmailReminder { get; init; }
    public bool SupportsReminderAfterStart { get; init; }
    public int? MaxReminders { get; init; }
    public int? MaxReminderOffsetMinutes { get; init; }
}
