using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Calendar;

public class CalendarItem
{
    public Guid Id { get; set; }
    public Guid CalendarId { get; set; }
    public AccountCalendar AssignedCalendar { get; set; }
    public string RemoteEventId { get; set; }
    public Guid EventTrackingId { get; set; }
    public string Title { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime LocalStartDate { get; set; }
    public DateTime LocalEndDate { get; set; }
    public bool IsAllDayEvent { get; set; }
    public CalendarItemShowAs ShowAs { get; set; }
    public CalendarItemStatus Status { get; set; }
    public bool IsHidden { get; set; }
    public string OrganizerDisplayName { get; set; }
    public string OrganizerEmail { get; set; }

    /// <summary>
    /// RRULE of a series parent.
    /// </summary>
    public string Recurrence { get; set; }

    /// <summary>
    /// The series parent of an occurrence; null for single events and series parents.
    /// </summary>
    public Guid? RecurringCalendarItemId { get; set; }

    public bool IsRecurringChild => RecurringCalendarItemId != null;
    public bool IsRecurringParent => !IsRecurringChild && !string.IsNullOrEmpty(Recurrence);
    public bool IsRecurringEvent => IsRecurringChild || IsRecurringParent;
}
