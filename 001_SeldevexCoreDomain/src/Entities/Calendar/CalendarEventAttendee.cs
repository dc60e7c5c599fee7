/*
 * Holds one attendee of a calendar item, linked by CalendarItemId, with a response status and an
 * organizer flag.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Calendar;

public class CalendarEventAttendee
{
    public Guid Id { get; set; }
    public Guid CalendarItemId { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public AttendeeStatus AttendenceStatus { get; set; }
    public bool IsOrganizer { get; set; }
}
