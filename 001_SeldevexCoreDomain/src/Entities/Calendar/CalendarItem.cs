using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Calendar;

public class CalendarItem
{
    public Guid Id { get; set; }
    public Guid CalendarId { get; set; }
    public AccountCalendar AssignedCalendar { get; set; }
    public string RemoteEventId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Location { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string StartTimeZone { get; set; }
    public string EndTimeZone { get; set; }
    public bool IsAllDayEvent { get; set; }
    public CalendarItemShowAs ShowAs { get; set; }
    public CalendarItemStatus Status { get; set; }

    /// <summary>
    /// Hidden items (declined invitations, for example) are not shown in the calendar.
    /// </summary>
    public bool IsHidden { get; set; }

    public string OrganizerDisplayName { get; set; }
    public string OrganizerEmail { get; set; }
    public string HtmlLink { get; set; }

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

    /// <summary>
    /// Attendees and reminders are kept under the series for its occurrences.
    /// </summary>
    public Guid EventTrackingId => IsRecurringChild ? RecurringCalendarItemId.Value : Id;

    public DateTime LocalStartDate => ToLocal(StartDate, StartTimeZone);
    public DateTime LocalEndDate => ToLocal(EndDate, EndTimeZone ?? StartTimeZone);

    /// <summary>
    /// StartDate and EndDate are wall-clock times of their zone; without a known zone they are taken as local already.
    /// </summary>
    private static DateTime ToLocal(DateTime value, string timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId) || !TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId, out var zone))
            return value;

        return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), zone, TimeZoneInfo.Local);
    }
}
