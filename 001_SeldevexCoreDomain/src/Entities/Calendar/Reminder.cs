/*
 * Stores one reminder of a calendar item: an offset in seconds and how it is delivered.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Calendar;

public class Reminder
{
    public Guid Id { get; set; }
    public Guid CalendarItemId { get; set; }
    public long DurationInSeconds { get; set; }
    public CalendarItemReminderType ReminderType { get; set; }
}
