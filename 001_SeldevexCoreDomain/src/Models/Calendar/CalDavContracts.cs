using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.CardDav;
using Seldevex.Core.Domain.Models.Connectivity;

namespace Seldevex.Core.Domain.Models.Calendar;

public sealed class CalDavConnectionSettings
{
    public Uri ServiceUri { get; init; }
    public string Username { get; init; }
    public string Password { get; init; }
    /// <summary>
    /// Set for OAuth accounts; the requests then carry a bearer token instead of basic credentials.
    /// </summary>
    public DavAuthenticationProfile Authentication { get; init; }
    public DavEndpointTrust EndpointTrust { get; init; }
}

public sealed class CalDavAccountDiscovery
{
    public string PrincipalHref { get; init; }
    public IReadOnlyList<string> CalendarHomeHrefs { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> CalendarUserAddresses { get; init; } = Array.Empty<string>();
    public string ScheduleInboxHref { get; init; }
    public string ScheduleOutboxHref { get; init; }
    public IReadOnlyList<string> DavCapabilities { get; init; } = Array.Empty<string>();
    public string DefaultAlarmVEventDateTime { get; init; }
    public string DefaultAlarmVEventDate { get; init; }
    public IReadOnlyList<CalDavCalendar> Calendars { get; init; } = Array.Empty<CalDavCalendar>();
}

public sealed class CalDavCalendar
{
    /// <summary>
    /// The collection's absolute href.
    /// </summary>
    public string RemoteCalendarId { get; init; }
    public string Name { get; init; }
    public string BackgroundColorHex { get; init; }
    public string CTag { get; init; }
    public string SyncToken { get; init; }
    public bool IsReadOnly { get; init; }
    public bool SupportsEvents { get; init; }
    public bool SupportsMultiget { get; init; }
    public bool SupportsSyncCollection { get; init; }
    public string DefaultAlarmVEventDateTime { get; init; }
    public string DefaultAlarmVEventDate { get; init; }
    public long? MaxResourceSize { get; init; }
    public int? MaxAttendeesPerInstance { get; init; }
    public long? QuotaAvailableBytes { get; init; }
    public long? QuotaUsedBytes { get; init; }
}

public sealed class CalDavResource
{
    public string ExactHref { get; init; }
    public string ETag { get; init; }
    public string IcsContent { get; init; }
    public bool IsDeleted { get; init; }
}

/// <summary>
/// One calendar resource as last read from or written to the server.
/// </summary>
public class CalDavResourceSnapshot
{
    public string ExactHref { get; set; }
    public string ETag { get; set; }
    public string IcsContent { get; set; }
}

/// <summary>
/// What is stored locally about one item of a calendar resource.
/// </summary>
public class CalendarIcsShadow
{
    public Guid CalendarItemId { get; set; }
    public string RemoteEventId { get; set; }
    public string ExactHref { get; set; }
    public string ETag { get; set; }
}

public sealed class CalDavSyncCollectionPage
{
    public string NextSyncToken { get; init; }
    public bool IsTruncated { get; init; }
    public IReadOnlyList<CalDavResource> Changes { get; init; } = Array.Empty<CalDavResource>();
}

public sealed class CalDavWriteRequest
{
    public string RemoteEventId { get; init; }
    /// <summary>
    /// The resource's href when it already exists; empty for a new resource, which is created under the calendar.
    /// </summary>
    public string ExactHref { get; init; }
    public string ETag { get; init; }
    public string IcsContent { get; init; }
    /// <summary>
    /// Sends If-None-Match: * so an existing resource is never replaced.
    /// </summary>
    public bool CreateOnly { get; init; }
}

public sealed class CalDavWriteResult
{
    public string ExactHref { get; init; }
    public string ETag { get; init; }
}

public sealed class CalDavManagedAttachmentResult
{
    public string ManagedId { get; init; }
    public string ETag { get; init; }
    public string IcsContent { get; init; }
}

/// <summary>
/// An ATTACH of a CalDAV event: its server id, name, type, size and, when the server sent it inline, its bytes.
/// </summary>
public sealed class CalDavEventAttachment
{
    public string RemoteAttachmentId { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    public string ContentType { get; init; } = string.Empty;
    public long Size { get; init; }
    public byte[] InlineData { get; init; }
    /// <summary>
    /// The ATTACH value when it is a URI.
    /// </summary>
    public string Uri { get; init; }
    /// <summary>
    /// The MANAGED-ID parameter (RFC 8607).
    /// </summary>
    public string ManagedId { get; init; }
}

public sealed class CalDavEventReminder
{
    public double DurationInSeconds { get; init; }
    public CalendarItemReminderType ReminderType { get; init; }
}

/// <summary>
/// One VALARM of a calendar's default-alarm property: its text and the reminder it stands for.
/// </summary>
public sealed record CalDavDefaultAlarm(string AlarmText, CalDavEventReminder? Reminder);

/// <summary>
/// One event (or expanded occurrence) read from a calendar resource.
/// </summary>
public class CalDavCalendarEvent
{
    public string RemoteEventId { get; set; }
    public string ExactHref { get; set; }
    public string ETag { get; set; }
    public CalendarItem Item { get; set; }
    public List<CalendarEventAttendee> Attendees { get; set; } = new();
    public List<CalDavEventReminder> Reminders { get; set; } = new();
}

/// <summary>
/// A failed WebDAV request: its HTTP status and the precondition names of its DAV:error body.
/// </summary>
public class DavRequestException : Exception
{
    public DavRequestException(int statusCode, string message, IReadOnlyList<string> errors = null, Exception innerException = null)
        : base(message, innerException)
    {
        StatusCode = statusCode;
        Errors = errors ?? [];
    }

    public int StatusCode { get; }
    public IReadOnlyList<string> Errors { get; }

    /// <summary>
    /// The server does not offer the request (method or report) at all.
    /// </summary>
    public bool IsUnsupportedRequest => StatusCode is 400 or 405 or 415 or 501 || HasError("{DAV:}supported-report");

    /// <summary>
    /// Matches an error by its {namespace}local name or by its local name alone.
    /// </summary>
    public bool HasError(string name)
        => Errors.Any(e => string.Equals(e, name, StringComparison.OrdinalIgnoreCase) || e.EndsWith("}" + name, StringComparison.OrdinalIgnoreCase));
}

public sealed class CalDavCalendarState
{
    public string RemoteCalendarId { get; set; }
    public string DefaultAlarmVEventDateTime { get; set; }
    public string DefaultAlarmVEventDate { get; set; }
    public long? MaxResourceSize { get; set; }
    public int? MaxAttendeesPerInstance { get; set; }
    public long? QuotaAvailableBytes { get; set; }
    public long? QuotaUsedBytes { get; set; }
}

/// <summary>
/// What the engines remember about an account's CalDAV server between runs.
/// </summary>
public sealed class CalDavAccountState
{
    public string PrincipalHref { get; set; } = string.Empty;
    public List<string> CalendarHomeHrefs { get; set; } = new();
    public List<string> CalendarUserAddresses { get; set; } = new();
    public string ScheduleInboxHref { get; set; } = string.Empty;
    public string ScheduleOutboxHref { get; set; } = string.Empty;
    public List<string> DavCapabilities { get; set; } = new();
    public string DefaultAlarmVEventDateTime { get; set; } = string.Empty;
    public string DefaultAlarmVEventDate { get; set; } = string.Empty;
    public DateTime DiscoveredAtUtc { get; set; }
    public List<CalDavCalendarState> Calendars { get; set; } = new();

    public bool HasDiscovery => CalendarHomeHrefs.Any(href => !string.IsNullOrWhiteSpace(href));

    public bool HasDavCapability(string capability)
        => DavCapabilities.Contains(capability, StringComparer.OrdinalIgnoreCase);

    public CalDavCalendarState FindCalendar(string remoteCalendarId)
        => Calendars.FirstOrDefault(calendar => string.Equals(
            calendar.RemoteCalendarId?.TrimEnd('/'), remoteCalendarId?.TrimEnd('/'), StringComparison.Ordinal));
}
