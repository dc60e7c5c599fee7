using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Services;

/// <summary>
/// A calendar invitation read from the iCalendar part of a received mail.
/// </summary>
public sealed class MailInvitation
{
    public MailInvitationMethod Method { get; init; }

    public string Uid { get; init; } = string.Empty;

    /// <summary>
    /// The RECURRENCE-ID of the occurrence the mail is about, in iCalendar form; empty for a whole event or series.
    /// </summary>
    public string RecurrenceId { get; init; } = string.Empty;

    public int Sequence { get; init; }

    public string Summary { get; init; } = string.Empty;

    public string OrganizerEmail { get; init; } = string.Empty;

    public string OrganizerName { get; init; } = string.Empty;

    public IReadOnlyList<MailInvitationAttendee> Attendees { get; init; } = Array.Empty<MailInvitationAttendee>();

    public DateTimeOffset? Start { get; init; }

    public DateTimeOffset? End { get; init; }

    public bool IsRecurring { get; init; }

    /// <summary>
    /// The calendar text exactly as the mail carried it.
    /// </summary>
    public string RawIcs { get; init; } = string.Empty;
}

public sealed class MailInvitationAttendee
{
    public string Email { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public AttendeeStatus Status { get; init; }
}

/// <summary>
/// What the reader shows for an invitation and which actions it offers.
/// </summary>
public sealed class MailInvitationState
{
    public MailInvitation Invitation { get; init; }

    public AttendeeStatus? CurrentResponse { get; init; }

    public Guid? CalendarItemId { get; init; }

    public bool IsOrganizer { get; init; }

    public bool IsOutdated { get; init; }

    public bool IsUpdate { get; init; }

    public bool IsCancelled { get; init; }

    public bool CanRespond { get; init; }

    public bool CanRemoveFromCalendar { get; init; }

    public string UnavailableReason { get; init; } = string.Empty;
}

/// <summary>
/// The copy of an invitation's event that a calendar already stores.
/// </summary>
public sealed class StoredInvitationEvent
{
    public string OrganizerEmail { get; init; } = string.Empty;

    /// <summary>
    /// SEQUENCE of the matching event or occurrence; null when only the series is stored.
    /// </summary>
    public int? Sequence { get; init; }

    /// <summary>
    /// SEQUENCE of the series master, when the stored copy has one.
    /// </summary>
    public int? SeriesSequence { get; init; }

    /// <summary>
    /// The user's own PARTSTAT in the stored copy.
    /// </summary>
    public AttendeeStatus? OwnStatus { get; init; }
}

public sealed class MailInvitationException : Exception
{
    public MailInvitationException(string message) : base(message)
    {
    }

    public MailInvitationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
