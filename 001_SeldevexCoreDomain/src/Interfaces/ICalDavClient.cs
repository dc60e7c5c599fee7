using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// The CalDAV protocol client (RFC 4791, 6578, 8607).
/// </summary>
public interface ICalDavClient
{
    /// <summary>
    /// Finds the principal, its calendar homes, scheduling addresses and the calendars of the homes.
    /// </summary>
    Task<CalDavAccountDiscovery> DiscoverAccountAsync(CalDavConnectionSettings settings, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<CalDavCalendar>> ListCalendarsAsync(CalDavConnectionSettings settings, IReadOnlyList<string> calendarHomeHrefs, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a calendar collection under <paramref name="calendarHomeHref"/> (MKCALENDAR) and returns its absolute href.
    /// </summary>
    Task<string> CreateCalendarCollectionAsync(CalDavConnectionSettings settings, string calendarHomeHref, string segment, string displayName, IReadOnlyList<string> components, CancellationToken cancellationToken = default);

    Task UpdateCalendarCollectionAsync(CalDavConnectionSettings settings, string remoteCalendarId, string displayName, string colorHex, CancellationToken cancellationToken = default);

    Task DeleteCalendarCollectionAsync(CalDavConnectionSettings settings, string remoteCalendarId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The href and ETag of every VTODO resource of the collection (calendar-query).
    /// </summary>
    Task<IReadOnlyList<CalDavResource>> ListTaskResourcesAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, CancellationToken cancellationToken = default);

    /// <summary>
    /// One page of changes since <paramref name="syncToken"/> (sync-collection).
    /// </summary>
    Task<CalDavSyncCollectionPage> SyncCollectionAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, string syncToken, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<CalDavResource>> MultiGetEventsAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, IReadOnlyList<string> hrefs, CancellationToken cancellationToken = default);

    Task<CalDavResource> DownloadEventAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, string href, CancellationToken cancellationToken = default);

    /// <summary>
    /// GET of one resource; a missing resource comes back marked deleted.
    /// </summary>
    Task<CalDavResource> GetEventResourceAsync(CalDavConnectionSettings settings, string href, CancellationToken cancellationToken = default);

    /// <summary>
    /// PUT of one resource: If-Match with the request's ETag, If-None-Match: * for a new one.
    /// </summary>
    Task<CalDavWriteResult> UpsertCalendarEventAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, CalDavWriteRequest request, CancellationToken cancellationToken = default);

    Task DeleteCalendarEventAsync(CalDavConnectionSettings settings, string href, string eTag, CancellationToken cancellationToken = default);

    Task<CalDavManagedAttachmentResult> AddManagedAttachmentAsync(CalDavConnectionSettings settings, string href, string eTag, string fileName, string contentType, byte[] content, CancellationToken cancellationToken = default);

    Task<CalDavManagedAttachmentResult> RemoveManagedAttachmentAsync(CalDavConnectionSettings settings, string href, string eTag, string managedId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams an attachment into <paramref name="destination"/>, failing above <paramref name="maximumBytes"/>.
    /// </summary>
    Task DownloadAttachmentAsync(CalDavConnectionSettings settings, Uri attachmentUri, bool useCredentials, Stream destination, long maximumBytes, CancellationToken cancellationToken = default);

    /// <summary>
    /// The ATTACH properties of the event <paramref name="remoteEventId"/> in the resource text.
    /// </summary>
    IReadOnlyList<CalDavEventAttachment> ReadEventAttachments(string icsContent, string remoteEventId);

    /// <summary>
    /// The events of one calendar resource, recurring ones expanded over the window.
    /// </summary>
    IReadOnlyList<CalDavCalendarEvent> ExpandCalendarResource(string icsContent, string exactHref, string eTag, DateTimeOffset periodStartUtc, DateTimeOffset periodEndUtc);
}
