/*
 * Holds one attendee's name, email, optional flag and attendance status for calendar sync.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

public sealed class SyncedCalendarAttendee
{
    public string Name { get; set; }
    public string Email { get; set; }
    public bool IsOptional { get; set; }

    public AttendeeStatus Status { get; set; }
}
