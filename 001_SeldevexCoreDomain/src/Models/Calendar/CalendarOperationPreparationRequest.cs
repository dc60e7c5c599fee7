/*
 * Carries one calendar operation together with the item it acts on, its optional attendees,
 * response comment, attachments and reminders, and the original item, attendees and reminders
 * beside them. The constructor copies each argument into a get-only property, so the request
 * cannot be re-pointed after it is built. Lists are stored as references, not copied, so a caller
 * that later changes a list it passed in changes what the request holds.
 */
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// A calendar action the user took, before it is turned into requests for the item's account.
/// </summary>
public class CalendarOperationPreparationRequest
{
    /// <summary>
    /// Only the operation and item are required; every other argument defaults to null and stays
    /// null in its property, so each optional list must be checked before use.
    /// </summary>
    public CalendarOperationPreparationRequest(CalendarSynchronizerOperation operation,
                                               CalendarItem calendarItem,
                                               List<CalendarEventAttendee> attendees = null,
                                               string responseComment = null,
                                               CalendarItem originalItem = null,
                                               List<CalendarEventAttendee> originalAttendees = null,
                                               List<CalendarAttachment> attachments = null,
                                               List<Reminder> reminders = null,
                                               List<Reminder> originalReminders = null)
    {
        Operation = operation;
        CalendarItem = calendarItem;
        Attendees = attendees;
        ResponseComment = responseComment;
        OriginalItem = originalItem;
        OriginalAttendees = originalAttendees;
        Attachments = attachments;
        Reminders = reminders;
        OriginalReminders = originalReminders;
    }

    public CalendarSynchronizerOperation Operation { get; }
    public CalendarItem CalendarItem { get; }
    public List<CalendarEventAttendee> Attendees { get; }
    public string ResponseComment { get; }
    public CalendarItem OriginalItem { get; }
    public List<CalendarEventAttendee> OriginalAttendees { get; }
    public List<CalendarAttachment> Attachments { get; }
    public List<Reminder> Reminders { get; }
    public List<Reminder> OriginalReminders { get; }
}
