using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// What the event editor opens with.
/// </summary>
public class CalendarEventComposeNavigationArgs
{
    /// <summary>
    /// The editor opens with unsaved input, so leaving it asks first.
    /// </summary>
    public bool HasPendingInput { get; init; }
    public Guid? SelectedCalendarId { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Location { get; init; } = string.Empty;
    public bool IsAllDay { get; init; }
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public string NotesHtml { get; init; } = string.Empty;
    public CalendarItemShowAs? ShowAs { get; init; }
    public List<CalendarEventAttendeeDraft> Attendees { get; init; } = new();
}
