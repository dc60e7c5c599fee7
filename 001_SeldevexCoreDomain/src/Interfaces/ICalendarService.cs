using Itenso.TimePeriod;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// The application's local calendar store.
/// </summary>
public interface ICalendarService
{
    Task<List<AccountCalendar>> GetAccountCalendarsAsync(Guid accountId);

    Task<AccountCalendar> GetAccountCalendarAsync(Guid calendarId);

    Task<CalendarItem> GetCalendarItemAsync(Guid calendarItemId);

    Task<CalendarItem> GetCalendarItemAsync(Guid calendarId, string remoteEventId);

    /// <summary>
    /// The item the target points at (an occurrence of a series for a Single target), or null.
    /// </summary>
    Task<CalendarItem> GetCalendarItemTargetAsync(CalendarItemTarget target);

    /// <summary>
    /// The calendar's events (occurrences expanded) that overlap the period.
    /// </summary>
    Task<List<CalendarItem>> GetCalendarEventsAsync(AccountCalendar calendar, TimeRange period);

    Task<List<CalendarItem>> GetRecurringChildrenAsync(Guid recurringParentId);

    Task<List<CalendarEventAttendee>> GetAttendeesAsync(Guid eventTrackingId);

    Task<List<Reminder>> GetRemindersAsync(Guid calendarItemId);

    Task<List<CalendarAttachment>> GetAttachmentsAsync(Guid calendarItemId);

    Task DeleteAttachmentsAsync(Guid calendarItemId);

    Task InsertOrReplaceAttachmentsAsync(IEnumerable<CalendarAttachment> attachments);

    // Used by 002 (CalDavSynchronizationEngine):
    Task MarkAttachmentDownloadedAsync(Guid attachmentId, string localFilePath);

    Task SaveRemindersAsync(Guid calendarItemId, List<Reminder> reminders);

    Task UpdateCalendarItemAsync(CalendarItem calendarItem, List<CalendarEventAttendee> attendees);
}
