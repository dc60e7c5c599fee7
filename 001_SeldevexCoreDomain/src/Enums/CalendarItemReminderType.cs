/*
 * How a Reminder is delivered: Popup, the default, or Email.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarItemReminderType
{
    Popup,
    Email,
}
