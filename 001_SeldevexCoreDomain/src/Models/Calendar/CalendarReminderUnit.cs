/*
 * Time units for calendar reminders, from minutes up to weeks.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public enum CalendarReminderUnit
{
    Minutes,
    Hours,
    Days,
    Weeks
}
