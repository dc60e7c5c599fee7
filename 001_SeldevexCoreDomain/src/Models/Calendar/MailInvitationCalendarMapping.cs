namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// The mail an invitation came in and the calendar item it was answered into.
/// </summary>
public class MailInvitationCalendarMapping
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public string MailCopyId { get; set; }
    public string InvitationUid { get; set; }
    public Guid CalendarId { get; set; }
    public Guid CalendarItemId { get; set; }
    public string CalendarRemoteEventId { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
}
