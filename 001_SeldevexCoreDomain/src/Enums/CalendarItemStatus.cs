/*
 * Response state of a calendar item; unlike AttendeeStatus it adds Cancelled.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarItemStatus
{
    NotResponded,
    Accepted,
    Tentative,
    Declined,
    Cancelled,
}
