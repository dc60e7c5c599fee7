using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Attachment model to a Seldevex event compose object.
/// </summary>
public class CalendarEventComposeAttachmentDraft
{
    public Guid Id { get; set; }
    /// <summary>
    /// File fields start as empty strings rather than null.
    /// </summary>
    public string FileName { get; set; } = string.Empty;
    public long Size { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public string FileExtension { get; set; } = string.Empty;
}

/// <summary>
/// Attendee model to an event compose object.
/// </summary>
public sealed record CalendarEventAttendeeDraft(string Name, string Email);

/// <summary>
/// Event recurrence model.
/// </summary>
public sealed class CalendarEventRecurrenceDraft
{
    public CalendarItemRecurrenceFrequency Frequency { get; init; }
    /// <summary>
    /// Defaults to 1 when the initializer sets no interval.
    /// </summary>
    public int Interval { get; init; } = 1;
    /// <summary>
    /// Starts as an empty list, never null, so callers can add weekdays directly; the list stays
    /// mutable although the property is init-only.
    /// </summary>
    public List<DayOfWeek> Weekdays { get; init; } = [];
    public DateTime? EndDate { get; init; }
}
