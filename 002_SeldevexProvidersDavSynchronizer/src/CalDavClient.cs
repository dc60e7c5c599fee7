/*
 * Speaks CalDAV and WebDAV to a calendar server and turns its answers into the program's calendar
 * models. Discovery runs OPTIONS, then PROPFIND on the service URI, the principal and the first
 * calendar home, and then lists every home's calendar collections. Sync, query and multiget
 * REPORTs, GET, PUT, DELETE and attachment POSTs then act on those collections and their members.
 * Every HTTP call goes through SendAsync, which builds the body, adds Basic or Bearer credentials
 * and turns unaccepted statuses into DavRequestException. Every multistatus body goes through
 * ParseMultiStatus, which makes hrefs absolute. The iCalendar side uses Ical.Net to expand
 * recurring events over a period and to read attachments, keying occurrences by UID plus a
 * recurrence key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Calendar = Ical.Net.Calendar;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

/// <summary>
/// The CalDAV protocol client over HttpClient: PROPFIND, PROPPATCH, MKCALENDAR, REPORT (calendar-query,
/// calendar-multiget, sync-collection), GET, PUT, DELETE and POST for managed attachments, with Basic or
/// Bearer authentication.
/// </summary>
public sealed class CalDavClient : ICalDavClient
{
    /// <summary>
    /// XML namespaces of the properties and reports read and written here: WebDAV, CalDAV, and the
    /// two extension namespaces that carry the ctag and the calendar color.
    /// </summary>
    private static readonly XNamespace Dav = "DAV:";
    private static readonly XNamespace Cal = "urn:ietf:params:xml:ns:caldav";
    private static readonly XNamespace CalendarServer = "http://calendarserver.org/ns/";
    private static readonly XNamespace Apple = "http://apple.com/ns/ical/";
    /// <summary>
    /// HttpMethod has no static members for these WebDAV verbs, so each is built once from its name
    /// and shared by every request.
    /// </summary>
    private static readonly HttpMethod Propfind = new("PROPFIND");
    private static readonly HttpMethod Proppatch = new("PROPPATCH");
    private static readonly HttpMethod Report = new("REPORT");
    private static readonly HttpMethod MkCalendar = new("MKCALENDAR");

    /// <summary>
    /// The only instance state; credentials and the service URI arrive with each call's settings
    /// instead.
    /// </summary>
    private readonly HttpClient _httpClient;

    public CalDavClient(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// Walks from the service URI to the account's calendars in four requests plus one PROPFIND per
    /// calendar home, falling back at each step when the server leaves a property out.
    /// </summary>
    public async Task<CalDavAccountDiscovery> DiscoverAccountAsync(CalDavConnectionSettings settings, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // OPTIONS goes first; a DAV header such as "1, 2, calendar-access" becomes a list of three
        // entries.
        var capabilities = await ReadCapabilitiesAsync(settings, settings.ServiceUri, cancellationToken).ConfigureAwait(false);

        // Depth 0 asks only about the service URI itself; calendar-home-set is asked here too, so
        // a server that answers it without naming a principal still yields a home.
        var context = await PropfindAsync(settings, settings.ServiceUri, "0",
            [Dav + "current-user-principal", Cal + "calendar-home-set"], cancellationToken).ConfigureAwait(false);
        var contextProps = context.FirstOrDefault()?.Properties;
        var principal = ReadHref(contextProps, Dav + "current-user-principal", settings.ServiceUri);

        // Without a current-user-principal the service URI stands in as the principal, so the
        // second PROPFIND goes to the same place as the first.
        var principalUri = principal is null ? settings.ServiceUri : new Uri(principal);
        var principalProps = (await PropfindAsync(settings, principalUri, "0",
            [Cal + "calendar-home-set", Cal + "calendar-user-address-set", Cal + "schedule-inbox-URL", Cal + "schedule-outbox-URL"],
            cancellationToken).ConfigureAwait(false)).FirstOrDefault()?.Properties;

        // The principal's home set is preferred; the one from the service URI is used only when
        // the principal lists none.
        var homes = ReadHrefs(principalProps, Cal + "calendar-home-set", principalUri);
        if (homes.Count == 0)
            homes = ReadHrefs(contextProps, Cal + "calendar-home-set", settings.ServiceUri);
        // Discovery cannot go on without a home; 0 is passed as the status because no HTTP error
        // occurred.
        if (homes.Count == 0)
            throw new DavRequestException(0, Translator.DavError_InvalidResponse);

        // Only the first home is asked for the default alarm properties; a home that lacks them
        // leaves both fields empty.
        var homeProps = (await PropfindAsync(settings, new Uri(homes[0]), "0",
            [Cal + "default-alarm-vevent-datetime", Cal + "default-alarm-vevent-date"], cancellationToken).ConfigureAwait(false))
            .FirstOrDefault()?.Properties;

        var calendars = await ListCalendarsAsync(settings, homes, cancellationToken).ConfigureAwait(false);

        // Missing properties become empty strings, not null. User addresses are kept as written
        // and trimmed, not resolved against a base URI, unlike the principal, inbox and outbox
        // hrefs.
        return new CalDavAccountDiscovery
        {
            PrincipalHref = principal ?? string.Empty,
            CalendarHomeHrefs = homes,
            CalendarUserAddresses = (principalProps?.Element(Cal + "calendar-user-address-set")?.Elements(Dav + "href") ?? [])
                .Select(href => href.Value.Trim())
                .Where(value => value.Length > 0)
                .ToList(),
            ScheduleInboxHref = ReadHref(principalProps, Cal + "schedule-inbox-URL", principalUri) ?? string.Empty,
            ScheduleOutboxHref = ReadHref(principalProps, Cal + "schedule-outbox-URL", principalUri) ?? string.Empty,
            DavCapabilities = capabilities,
            DefaultAlarmVEventDateTime = homeProps?.Element(Cal + "default-alarm-vevent-datetime")?.Value ?? string.Empty,
            DefaultAlarmVEventDate = homeProps?.Element(Cal + "default-alarm-vevent-date")?.Value ?? string.Empty,
            Calendars = calendars
        };
    }

    /// <summary>
    /// Sends one Depth 1 PROPFIND per home, which answers for the home and its children. Only
    /// entries whose resourcetype holds a CalDAV calendar element become CalDavCalendar rows, so
    /// the home itself and plain folders drop out. A null list or blank hrefs cause no request.
    /// </summary>
    public async Task<IReadOnlyList<CalDavCalendar>> ListCalendarsAsync(CalDavConnectionSettings settings, IReadOnlyList<string> calendarHomeHrefs, CancellationToken cancellationToken = default)
    {
        var calendars = new List<CalDavCalendar>();
        foreach (var home in calendarHomeHrefs ?? [])
        {
            if (string.IsNullOrWhiteSpace(home))
                continue;

            // Home hrefs resolve against the service URI, so both the absolute hrefs from
            // discovery and server-relative ones work.
            var responses = await PropfindAsync(settings, Resolve(settings, home), "1",
                [
                    Dav + "resourcetype", Dav + "displayname", CalendarServer + "getctag", Dav + "sync-token",
                    Cal + "supported-calendar-component-set", Apple + "calendar-color", Dav + "current-user-privilege-set",
                    Dav + "supported-report-set", Cal + "max-resource-size", Cal + "max-attendees-per-instance",
                    Dav + "quota-available-bytes", Dav + "quota-used-bytes",
                    Cal + "default-alarm-vevent-datetime", Cal + "default-alarm-vevent-date"
                ], cancellationToken).ConfigureAwait(false);

            foreach (var response in responses)
            {
                var props = response.Properties;
                // Also skips responses with no successful properties, since Properties is then
                // null.
                if (props?.Element(Dav + "resourcetype")?.Element(Cal + "calendar") is null)
                    continue;

                // Each of these lists stays null when the server omits its property, and the flags
                // below read null as no restriction rather than nothing allowed.
                var components = props.Element(Cal + "supported-calendar-component-set")?.Elements(Cal + "comp")
                    .Select(comp => (string)comp.Attribute("name") ?? string.Empty)
                    .ToList();
                // Privileges and reports are kept as the qualified names of the elements inside
                // each wrapper, for example {DAV:}write-content.
                var privileges = props.Element(Dav + "current-user-privilege-set")?.Descendants(Dav + "privilege")
                    .SelectMany(privilege => privilege.Elements())
                    .Select(privilege => privilege.Name)
                    .ToList();
                var reports = props.Element(Dav + "supported-report-set")?.Descendants(Dav + "report")
                    .SelectMany(report => report.Elements())
                    .Select(report => report.Name)
                    .ToList();
                var syncToken = props.Element(Dav + "sync-token")?.Value;

                // RemoteCalendarId is the absolute href from the multistatus, the form later calls
                // resolve and IsCollection compares. IsReadOnly holds only when a privilege set
                // came back without all, write or write-content. SupportsSyncCollection falls back
                // to whether a sync token was sent when no report set came.
                calendars.Add(new CalDavCalendar
                {
                    RemoteCalendarId = response.Href,
                    Name = props.Element(Dav + "displayname")?.Value,
                    BackgroundColorHex = props.Element(Apple + "calendar-color")?.Value?.Trim(),
                    CTag = props.Element(CalendarServer + "getctag")?.Value,
                    SyncToken = syncToken,
                    // Without a component set the collection takes every component (RFC 4791 5.2.3).
                    SupportsEvents = components is null || components.Contains("VEVENT", StringComparer.OrdinalIgnoreCase),
                    IsReadOnly = privileges is not null
                                 && !privileges.Any(name => name == Dav + "all" || name == Dav + "write" || name == Dav + "write-content"),
                    SupportsMultiget = reports is null || reports.Contains(Cal + "calendar-multiget"),
                    SupportsSyncCollection = reports is null ? !string.IsNullOrWhiteSpace(syncToken) : reports.Contains(Dav + "sync-collection"),
                    MaxResourceSize = ParseLong(props.Element(Cal + "max-resource-size")?.Value),
                    MaxAttendeesPerInstance = (int?)ParseLong(props.Element(Cal + "max-attendees-per-instance")?.Value),
                    QuotaAvailableBytes = ParseLong(props.Element(Dav + "quota-available-bytes")?.Value),
                    QuotaUsedBytes = ParseLong(props.Element(Dav + "quota-used-bytes")?.Value),
                    DefaultAlarmVEventDateTime = props.Element(Cal + "default-alarm-vevent-datetime")?.Value,
                    DefaultAlarmVEventDate = props.Element(Cal + "default-alarm-vevent-date")?.Value
                });
            }
        }

        return calendars;
    }

    /// <summary>
    /// Builds the new collection URI as the home plus the escaped segment and a trailing slash, so
    /// home /cal/u/ and segment "Work Plan" give /cal/u/Work%20Plan/; its absolute form is returned
    /// as the calendar id. The slash forced onto the home keeps new Uri from replacing the home's
    /// last segment.
    /// </summary>
    public async Task<string> CreateCalendarCollectionAsync(CalDavConnectionSettings settings, string calendarHomeHref, string segment, string displayName, IReadOnlyList<string> components, CancellationToken cancellationToken = default)
    {
        var home = Resolve(settings, calendarHomeHref.TrimEnd('/') + "/");
        var target = new Uri(home, Uri.EscapeDataString(segment) + "/");
        // A null component list asks for VEVENT only; an empty list sends an empty component set.
        var body = new XDocument(new XElement(Cal + "mkcalendar",
            new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "C", Cal.NamespaceName),
            new XElement(Dav + "set", new XElement(Dav + "prop",
                new XElement(Dav + "displayname", displayName ?? string.Empty),
                new XElement(Cal + "supported-calendar-component-set",
                    (components ?? ["VEVENT"]).Select(component => new XElement(Cal + "comp", new XAttribute("name", component))))))));

        // The body is not read: any failure status throws inside SendAsync, so reaching the return
        // means the MKCALENDAR was accepted.
        using var response = await SendAsync(settings, MkCalendar, target, body, null, null, true, cancellationToken).ConfigureAwait(false);
        return target.AbsoluteUri;
    }

    /// <summary>
    /// Always sets the display name, empty when null, and sets the color only when one is given, so
    /// a blank color leaves the server's color as it is.
    /// </summary>
    public async Task UpdateCalendarCollectionAsync(CalDavConnectionSettings settings, string remoteCalendarId, string displayName, string colorHex, CancellationToken cancellationToken = default)
    {
        var prop = new XElement(Dav + "prop", new XElement(Dav + "displayname", displayName ?? string.Empty));
        if (!string.IsNullOrWhiteSpace(colorHex))
            prop.Add(new XElement(Apple + "calendar-color", colorHex));

        var body = new XDocument(new XElement(Dav + "propertyupdate",
            new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName),
            new XElement(Dav + "set", prop)));

        using var response = await SendAsync(settings, Proppatch, Resolve(settings, remoteCalendarId), body, null, null, true, cancellationToken).ConfigureAwait(false);
        // A 207 carries one status per property; a refused property fails the update.
        var failed = ParseMultiStatus(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false), response.RequestMessage!.RequestUri!)
            .SelectMany(item => item.FailedStatuses)
            .FirstOrDefault();
        // FirstOrDefault gives 0 when no propstat failed, and 404 propstats are never listed as
        // failed, so those pass. The first failing status, for example 403, becomes the exception
        // status, with the message "HTTP 403".
        if (failed != 0)
            throw new DavRequestException(failed, MapErrorMessage(failed, []));
    }

    /// <summary>
    /// A 404 is accepted, so deleting a calendar that is already gone does not throw.
    /// </summary>
    public async Task DeleteCalendarCollectionAsync(CalDavConnectionSettings settings, string remoteCalendarId, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(settings, HttpMethod.Delete, Resolve(settings, remoteCalendarId), null, null, null, true, cancellationToken, HttpStatusCode.NotFound).ConfigureAwait(false);
    }

    /// <summary>
    /// Asks with a calendar-query REPORT for the etags of members holding a VTODO inside VCALENDAR,
    /// without their data. Entries for the collection itself and entries with no successful
    /// properties are dropped.
    /// </summary>
    public async Task<IReadOnlyList<CalDavResource>> ListTaskResourcesAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, CancellationToken cancellationToken = default)
    {
        var body = new XDocument(new XElement(Cal + "calendar-query",
            new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "C", Cal.NamespaceName),
            new XElement(Dav + "prop", new XElement(Dav + "getetag")),
            new XElement(Cal + "filter",
                new XElement(Cal + "comp-filter", new XAttribute("name", "VCALENDAR"),
                    new XElement(Cal + "comp-filter", new XAttribute("name", "VTODO"))))));

        var responses = await ReportAsync(settings, calendar, body, "1", cancellationToken).ConfigureAwait(false);
        return responses
            .Where(response => response.Properties is not null && !IsCollection(response.Href, calendar))
            .Select(response => new CalDavResource
            {
                ExactHref = response.Href,
                ETag = response.Properties.Element(Dav + "getetag")?.Value ?? string.Empty
            })
            .ToList();
    }

    /// <summary>
    /// Sends the previous token, with null going out as an empty sync-token element, and gets back
    /// the members changed since then with their etags. The page's NextSyncToken is what the caller
    /// sends next time. Member statuses 404 or 410 become deletions; other members carry only an
    /// etag, and their content must be fetched separately.
    /// </summary>
    public async Task<CalDavSyncCollectionPage> SyncCollectionAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, string syncToken, CancellationToken cancellationToken = default)
    {
        var body = new XDocument(new XElement(Dav + "sync-collection",
            new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName),
            new XElement(Dav + "sync-token", syncToken ?? string.Empty),
            new XElement(Dav + "sync-level", "1"),
            new XElement(Dav + "prop", new XElement(Dav + "getetag"))));

        var uri = Resolve(settings, calendar.RemoteCalendarId);
        using var response = await SendAsync(settings, Report, uri, body, null, null, true, cancellationToken).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // The document is parsed once and kept, because the new sync-token sits at the multistatus
        // root, outside any response element.
        var document = ParseXml(text);
        var items = ParseMultiStatus(document, uri);

        var changes = new List<CalDavResource>();
        var truncated = false;
        foreach (var item in items)
        {
            // The collection itself answering 507 marks a truncated page (RFC 6578 3.6).
            if (IsCollection(item.Href, calendar))
            {
                truncated |= item.Status == 507;
                continue;
            }

            // A deleted member carries no etag; a changed member without getetag gets an empty
            // string.
            changes.Add(item.Status is 404 or 410
                ? new CalDavResource { ExactHref = item.Href, IsDeleted = true }
                : new CalDavResource { ExactHref = item.Href, ETag = item.Properties?.Element(Dav + "getetag")?.Value ?? string.Empty });
        }

        // A missing root token gives an empty string, which the next call would send as an empty
        // sync-token.
        return new CalDavSyncCollectionPage
        {
            NextSyncToken = document.Root?.Element(Dav + "sync-token")?.Value ?? string.Empty,
            IsTruncated = truncated,
            Changes = changes
        };
    }

    /// <summary>
    /// Fetches etags and calendar data of the given members in one calendar-multiget REPORT; a null
    /// or empty list returns at once without a request. Each href is resolved against the service
    /// URI and sent as its absolute path, so an href ending in /cal/u/work/a.ics is sent as
    /// /cal/u/work/a.ics.
    /// </summary>
    public async Task<IReadOnlyList<CalDavResource>> MultiGetEventsAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, IReadOnlyList<string> hrefs, CancellationToken cancellationToken = default)
    {
        if (hrefs is null || hrefs.Count == 0)
            return [];

        var body = new XDocument(new XElement(Cal + "calendar-multiget",
            new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "C", Cal.NamespaceName),
            new XElement(Dav + "prop", new XElement(Dav + "getetag"), new XElement(Cal + "calendar-data")),
            hrefs.Select(href => new XElement(Dav + "href", Resolve(settings, href).AbsolutePath))));

        // Depth 0, because the members are named in the body rather than found by walking the
        // collection.
        var responses = await ReportAsync(settings, calendar, body, "0", cancellationToken).ConfigureAwait(false);
        // A 404 or 410 marks the member deleted. An answer with no successful properties gives an
        // entry with no etag and no content that is not marked deleted.
        return responses
            .Select(response => response.Status is 404 or 410 || response.Properties is null
                ? new CalDavResource { ExactHref = response.Href, IsDeleted = response.Status is 404 or 410 }
                : new CalDavResource
                {
                    ExactHref = response.Href,
                    ETag = response.Properties.Element(Dav + "getetag")?.Value ?? string.Empty,
                    IcsContent = response.Properties.Element(Cal + "calendar-data")?.Value ?? string.Empty
                })
            .ToList();
    }

    /// <summary>
    /// The calendar argument is not used; this is a plain GET by href.
    /// </summary>
    public Task<CalDavResource> DownloadEventAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, string href, CancellationToken cancellationToken = default)
        => GetEventResourceAsync(settings, href, cancellationToken);

    /// <summary>
    /// 404 and 410 are let through SendAsync, so an event that has vanished comes back as a deleted
    /// resource instead of an exception.
    /// </summary>
    public async Task<CalDavResource> GetEventResourceAsync(CalDavConnectionSettings settings, string href, CancellationToken cancellationToken = default)
    {
        var uri = Resolve(settings, href);
        using var response = await SendAsync(settings, HttpMethod.Get, uri, null, null, null, true, cancellationToken, HttpStatusCode.NotFound, HttpStatusCode.Gone).ConfigureAwait(false);
        if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
            return new CalDavResource { ExactHref = uri.AbsoluteUri, IsDeleted = true };

        // ETag is the header as EntityTagHeaderValue prints it, with quotes and any W/ prefix, the
        // form later passed back for If-Match.
        return new CalDavResource
        {
            ExactHref = uri.AbsoluteUri,
            ETag = response.Headers.ETag?.ToString() ?? string.Empty,
            IcsContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// A blank ExactHref means a new member named after the escaped remote event id plus .ics, so
    /// id "a b" in /cal/u/work/ gives /cal/u/work/a%20b.ics; otherwise the existing href is written
    /// over.
    /// </summary>
    public async Task<CalDavWriteResult> UpsertCalendarEventAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, CalDavWriteRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var isNew = string.IsNullOrWhiteSpace(request.ExactHref);
        var uri = isNew
            ? new Uri(Resolve(settings, calendar.RemoteCalendarId.TrimEnd('/') + "/"), Uri.EscapeDataString(request.RemoteEventId) + ".ics")
            : Resolve(settings, request.ExactHref);

        var headers = new List<(string, string)>();
        // If-None-Match * makes the PUT fail when the member already exists; it is sent for
        // create-only writes and for new members without an etag. Otherwise a known etag goes in
        // If-Match, so a write over a member that changed since it was read fails instead of
        // overwriting. An existing href with no etag sends neither header.
        if (request.CreateOnly || isNew && string.IsNullOrWhiteSpace(request.ETag))
            headers.Add(("If-None-Match", "*"));
        else if (!string.IsNullOrWhiteSpace(request.ETag))
            headers.Add(("If-Match", request.ETag));

        // The content type sits on the content itself; SendAsync keeps it because no XML body is
        // passed.
        var content = new StringContent(request.IcsContent ?? string.Empty, Encoding.UTF8);
        content.Headers.ContentType = new MediaTypeHeaderValue("text/calendar") { CharSet = "utf-8" };

        using var response = await SendAsync(settings, HttpMethod.Put, uri, null, content, headers, true, cancellationToken).ConfigureAwait(false);
        // The ETag is empty when the PUT response carries no ETag header.
        return new CalDavWriteResult
        {
            ExactHref = uri.AbsoluteUri,
            ETag = response.Headers.ETag?.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// Sends If-Match only when an etag is known; 404 and 410 are accepted, so an event already
    /// removed on the server does not fail the delete.
    /// </summary>
    public async Task DeleteCalendarEventAsync(CalDavConnectionSettings settings, string href, string eTag, CancellationToken cancellationToken = default)
    {
        var headers = string.IsNullOrWhiteSpace(eTag) ? null : new List<(string, string)> { ("If-Match", eTag) };
        using var response = await SendAsync(settings, HttpMethod.Delete, Resolve(settings, href), null, null, headers, true, cancellationToken, HttpStatusCode.NotFound, HttpStatusCode.Gone).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts the raw bytes to the event href with the attachment-add action query. The file name
    /// goes into both the plain and the encoded filename* Content-Disposition parameters. A blank
    /// content type becomes application/octet-stream, and null content sends an empty body.
    /// </summary>
    public async Task<CalDavManagedAttachmentResult> AddManagedAttachmentAsync(CalDavConnectionSettings settings, string href, string eTag, string fileName, string contentType, byte[] content, CancellationToken cancellationToken = default)
    {
        var uri = new Uri(Resolve(settings, href).AbsoluteUri + "?action=attachment-add");
        var body = new ByteArrayContent(content ?? []);
        body.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        body.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName, FileNameStar = fileName };
        return await PostAttachmentActionAsync(settings, uri, eTag, body, cancellationToken).ConfigureAwait(false);
    }

    public Task<CalDavManagedAttachmentResult> RemoveManagedAttachmentAsync(CalDavConnectionSettings settings, string href, string eTag, string managedId, CancellationToken cancellationToken = default)
    {
        // The managed id is escaped into the query; a null id sends an empty managed-id parameter.
        var uri = new Uri(Resolve(settings, href).AbsoluteUri + "?action=attachment-remove&managed-id=" + Uri.EscapeDataString(managedId ?? string.Empty));
        return PostAttachmentActionAsync(settings, uri, eTag, null, cancellationToken);
    }

    /// <summary>
    /// Streams the attachment into destination chunk by chunk, sending credentials only when
    /// useCredentials is set. Each chunk is written only after the running total is checked, so
    /// with a 100,000-byte limit and two full 81,920-byte reads the first chunk is written and the
    /// second throws 413, leaving 81,920 bytes in destination.
    /// </summary>
    public async Task DownloadAttachmentAsync(CalDavConnectionSettings settings, Uri attachmentUri, bool useCredentials, Stream destination, long maximumBytes, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(destination);

        using var response = await SendAsync(settings, HttpMethod.Get, attachmentUri, null, null, null, useCredentials, cancellationToken).ConfigureAwait(false);
        // A declared Content-Length over the limit fails before any byte is read; a missing length
        // is null, and the lifted comparison is then false.
        if (response.Content.Headers.ContentLength > maximumBytes)
            throw new DavRequestException(413, Translator.DavError_ResourceTooLarge);

        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        var buffer = new byte[81920];
        long total = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            total += read;
            // A server that sends more than it announced is cut off at the limit too.
            if (total > maximumBytes)
                throw new DavRequestException(413, Translator.DavError_ResourceTooLarge);

            await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Finds the event named by a remote id, either a UID alone or a UID, the separator and a
    /// recurrence key, and lists its ATTACH properties. Blank or unparsable text, or no event with
    /// that UID, gives an empty list.
    /// </summary>
    public IReadOnlyList<CalDavEventAttachment> ReadEventAttachments(string icsContent, string remoteEventId)
    {
        var calendar = LoadCalendar(icsContent);
        if (calendar is null)
            return [];

        var (uid, recurrenceKey) = SplitRemoteEventId(remoteEventId);
        var events = calendar.Events
            .Where(calendarEvent => string.Equals(calendarEvent.Uid, uid, StringComparison.Ordinal))
            .ToList();
        // An occurrence reads its own override; without one it shares the master's attachments.
        var source = events.FirstOrDefault(calendarEvent => recurrenceKey is not null && calendarEvent.RecurrenceId is not null
                                                            && FormatRecurrenceKey(calendarEvent.RecurrenceId) == recurrenceKey)
                     ?? events.FirstOrDefault(calendarEvent => calendarEvent.RecurrenceId is null)
                     ?? events.FirstOrDefault();
        // Reached only when no event carries the UID; otherwise the last fallback has already
        // taken the first such event, for example an override when there is no master and no key
        // matched.
        if (source is null)
            return [];

        var attachments = new List<CalDavEventAttachment>();
        var index = 0;
        // index counts every ATTACH, including those with neither data nor URI, so ids and default
        // names follow position: an unnamed inline second ATTACH gets inline:1 and attachment-2.
        foreach (var attachment in source.Attachments)
        {
            var parameters = attachment.Parameters;
            var managedId = parameters.Get("MANAGED-ID");
            // The name comes from the first of FILENAME, X-FILENAME and X-APPLE-FILENAME that is
            // set.
            var fileName = parameters.Get("FILENAME") ?? parameters.Get("X-FILENAME") ?? parameters.Get("X-APPLE-FILENAME");
            // A missing or unparsable SIZE parameter gives 0.
            var size = long.TryParse(parameters.Get("SIZE"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var declared) ? declared : 0;
            // Inline data is checked before a URI; its size falls back to the data's byte length
            // when no positive SIZE is declared.
            if (attachment.Data is { } data)
            {
                attachments.Add(new CalDavEventAttachment
                {
                    RemoteAttachmentId = managedId ?? $"inline:{index}",
                    ManagedId = managedId,
                    FileName = string.IsNullOrWhiteSpace(fileName) ? $"attachment-{index + 1}" : fileName,
                    ContentType = attachment.FormatType ?? string.Empty,
                    Size = size > 0 ? size : data.Length,
                    InlineData = data
                });
            }
            else if (attachment.Uri is { } uri)
            {
                // Without a MANAGED-ID the raw URI text is the id, and its last path segment,
                // unescaped, names the file, so a URI ending in /My%20File.pdf gives My File.pdf.
                // Size stays 0 unless SIZE is given.
                var value = uri.OriginalString;
                attachments.Add(new CalDavEventAttachment
                {
                    RemoteAttachmentId = managedId ?? value,
                    ManagedId = managedId,
                    FileName = !string.IsNullOrWhiteSpace(fileName)
                        ? fileName
                        : Uri.UnescapeDataString(value.TrimEnd('/').Split('/').Last()),
                    ContentType = attachment.FormatType ?? string.Empty,
                    Size = size,
                    Uri = value
                });
            }

            index++;
        }

        return attachments;
    }

    /// <summary>
    /// Turns one iCalendar resource into rows, per UID: the master as one row, each override as its
    /// own row, and for a recurring master each generated occurrence in the period that no override
    /// covers. Master and overrides are returned whatever their dates. Events without a UID are
    /// skipped, and blank or unparsable text gives an empty list.
    /// </summary>
    public IReadOnlyList<CalDavCalendarEvent> ExpandCalendarResource(string icsContent, string exactHref, string eTag, DateTimeOffset periodStartUtc, DateTimeOffset periodEndUtc)
    {
        var calendar = LoadCalendar(icsContent);
        if (calendar is null)
            return [];

        var results = new List<CalDavCalendarEvent>();
        foreach (var group in calendar.Events.Where(calendarEvent => !string.IsNullOrWhiteSpace(calendarEvent.Uid)).GroupBy(calendarEvent => calendarEvent.Uid))
        {
            // When several events of a UID lack a RECURRENCE-ID, only the first counts as the
            // master.
            var master = group.FirstOrDefault(calendarEvent => calendarEvent.RecurrenceId is null);
            var overrides = group.Where(calendarEvent => calendarEvent.RecurrenceId is not null).ToList();
            // The master row keeps the bare UID as its id and carries its RRULE lines in
            // Recurrence.
            if (master is not null)
                results.Add(ToCalendarEvent(master, master.Uid, exactHref, eTag, null));

            // Overrides come first so an occurrence the server rewrote keeps its own data.
            var taken = new HashSet<string>(StringComparer.Ordinal);
            // Each override is keyed as UID, separator and its recurrence key, even when its
            // master is absent.
            foreach (var occurrenceEvent in overrides)
            {
                var key = FormatRecurrenceKey(occurrenceEvent.RecurrenceId);
                // The key lets the occurrence loop skip the generated instance this override
                // replaces, since both sides format through FormatRecurrenceKey in UTC.
                taken.Add(key);
                results.Add(ToCalendarEvent(occurrenceEvent, $"{group.Key}{RecurrenceSeparator}{key}", exactHref, eTag, group.Key));
            }

            // Non-recurring masters and overrides without a master need no expansion.
            if (master is null || master.RecurrenceRules.Count == 0)
                continue;

            // Occurrences are asked for from the period start in UTC and read only up to the first
            // one starting at or after the period end.
            var occurrences = master.GetOccurrences(new CalDateTime(periodStartUtc.UtcDateTime, "UTC"))
                .TakeWhile(occurrence => occurrence.Period.StartTime.AsUtc < periodEndUtc.UtcDateTime);
            foreach (var occurrence in occurrences)
            {
                var key = FormatRecurrenceKey(occurrence.Period.StartTime);
                // HashSet.Add returns false for a key already present, so an instance an override
                // replaced, or a repeated start, is skipped.
                if (!taken.Add(key))
                    continue;

                var instance = ToCalendarEvent(master, $"{group.Key}{RecurrenceSeparator}{key}", exactHref, eTag, group.Key);
                // Each instance is built from the master and moved: the master's length, say 90
                // minutes, is added to the occurrence start to give the instance end.
                var duration = instance.Item.EndDate - instance.Item.StartDate;
                instance.Item.StartDate = occurrence.Period.StartTime.AsUtc;
                instance.Item.EndDate = instance.Item.StartDate + duration;
                instance.Item.Recurrence = null;
                results.Add(instance);
            }
        }

        return results;
    }

    /// <summary>
    /// Taken from CalDavRemoteEventIdExtensions, so ids built and split here use the same separator
    /// as that class.
    /// </summary>
    internal const string RecurrenceSeparator = CalDavRemoteEventIdExtensions.RecurrenceSeparator;

    /// <summary>
    /// Maps one VEVENT to a CalendarItem with attendees and reminders under a fresh Guid on each
    /// call, so expanding the same text twice gives different ids. The end falls back from DTEND to
    /// DTSTART plus DURATION, then to DTSTART itself, and a DTSTART without a time marks an all-day
    /// event. Recurrence text is written only when parentUid is null.
    /// </summary>
    private static CalDavCalendarEvent ToCalendarEvent(CalendarEvent source, string remoteEventId, string exactHref, string eTag, string parentUid)
    {
        var start = source.DtStart;
        var end = source.DtEnd ?? (source.Duration is { } duration && start is not null ? start.Add(duration) : start);
        var item = new CalendarItem
        {
            Id = Guid.NewGuid(),
            RemoteEventId = remoteEventId,
            Title = source.Summary ?? string.Empty,
            Description = source.Description ?? string.Empty,
            Location = source.Location ?? string.Empty,
            IsAllDayEvent = start is not null && !start.HasTime,
            StartDate = start?.AsUtc ?? default,
            EndDate = end?.AsUtc ?? start?.AsUtc ?? default,
            StartTimeZone = start?.TzId,
            EndTimeZone = end?.TzId,
            OrganizerEmail = StripMailTo(source.Organizer?.Value?.OriginalString),
            OrganizerDisplayName = source.Organizer?.CommonName ?? string.Empty,
            Recurrence = parentUid is null && source.RecurrenceRules.Count > 0
                ? string.Join("\n", source.RecurrenceRules.Select(rule => "RRULE:" + rule))
                : null
        };

        // Only alarms with a relative trigger become reminders, all as popups, with the sign
        // dropped, so triggers 15 minutes before or after the start both give 900 seconds.
        // Attendees point at the item through its new Id.
        return new CalDavCalendarEvent
        {
            RemoteEventId = remoteEventId,
            ExactHref = exactHref,
            ETag = eTag,
            Item = item,
            Attendees = source.Attendees.Select(attendee => new CalendarEventAttendee
            {
                Id = Guid.NewGuid(),
                CalendarItemId = item.Id,
                Email = StripMailTo(attendee.Value?.OriginalString),
                Name = attendee.CommonName ?? string.Empty,
                AttendenceStatus = ParseParticipation(attendee.ParticipationStatus)
            }).ToList(),
            Reminders = source.Alarms
                .Select(alarm => alarm.Trigger?.Duration)
                .Where(duration => duration is not null)
                .Select(duration => new CalDavEventReminder
                {
                    DurationInSeconds = Math.Abs(duration!.Value.ToTimeSpanUnspecified().TotalSeconds),
                    ReminderType = CalendarItemReminderType.Popup
                })
                .ToList()
        };
    }

    /// <summary>
    /// Compared without regard to case; null and every other value, such as NEEDS-ACTION, map to
    /// NotResponded.
    /// </summary>
    internal static AttendeeStatus ParseParticipation(string value) => value?.ToUpperInvariant() switch
    {
        "ACCEPTED" => AttendeeStatus.Accepted,
        "DECLINED" => AttendeeStatus.Declined,
        "TENTATIVE" => AttendeeStatus.Tentative,
        _ => AttendeeStatus.NotResponded
    };

    /// <summary>
    /// Removes a leading mailto: in any letter case; null gives an empty string and other values
    /// pass through unchanged.
    /// </summary>
    private static string StripMailTo(string value)
        => value is null ? string.Empty
            : value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? value[7..] : value;

    /// <summary>
    /// Splits at the first separator: text before it is the UID, text after it the recurrence key.
    /// Without a separator the whole id is the UID and the key is null; null input gives an empty
    /// UID.
    /// </summary>
    internal static (string Uid, string RecurrenceKey) SplitRemoteEventId(string remoteEventId)
    {
        var value = remoteEventId ?? string.Empty;
        var index = value.IndexOf(RecurrenceSeparator, StringComparison.Ordinal);
        return index < 0 ? (value, null) : (value[..index], value[(index + RecurrenceSeparator.Length)..]);
    }

    /// <summary>
    /// Timed values give the UTC instant as yyyyMMdd'T'HHmmss'Z' and date-only values give
    /// yyyyMMdd, so a RECURRENCE-ID and a generated occurrence naming the same instant produce
    /// equal keys.
    /// </summary>
    internal static string FormatRecurrenceKey(CalDateTime value)
        => value.HasTime
            ? value.AsUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)
            : value.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Blank text and any parse exception both give null, which every caller turns into an empty
    /// list.
    /// </summary>
    private static Calendar LoadCalendar(string icsContent)
    {
        if (string.IsNullOrWhiteSpace(icsContent))
            return null;

        try
        {
            return Calendar.Load(icsContent);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Shared by add and remove: asks for the updated event back with Prefer return=representation,
    /// adds If-Match when an etag is known, and always sends a body, empty for removal. ManagedId
    /// comes from the Cal-Managed-ID header, null if absent, and the calendar text is read only
    /// when the response is text/calendar.
    /// </summary>
    private async Task<CalDavManagedAttachmentResult> PostAttachmentActionAsync(CalDavConnectionSettings settings, Uri uri, string eTag, HttpContent content, CancellationToken cancellationToken)
    {
        var headers = new List<(string, string)> { ("Prefer", "return=representation") };
        if (!string.IsNullOrWhiteSpace(eTag))
            headers.Add(("If-Match", eTag));

        using var response = await SendAsync(settings, HttpMethod.Post, uri, null, content ?? new ByteArrayContent([]), headers, true, cancellationToken).ConfigureAwait(false);
        var mediaType = response.Content.Headers.ContentType?.MediaType;
        return new CalDavManagedAttachmentResult
        {
            ManagedId = response.Headers.TryGetValues("Cal-Managed-ID", out var ids) ? ids.FirstOrDefault() : null,
            ETag = response.Headers.ETag?.ToString() ?? string.Empty,
            IcsContent = string.Equals(mediaType, "text/calendar", StringComparison.OrdinalIgnoreCase)
                ? await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false)
                : string.Empty
        };
    }

    /// <summary>
    /// Splits every DAV header value on commas and drops blanks; no DAV header gives an empty list.
    /// </summary>
    private async Task<List<string>> ReadCapabilitiesAsync(CalDavConnectionSettings settings, Uri uri, CancellationToken cancellationToken)
    {
        using var response = await SendAsync(settings, HttpMethod.Options, uri, null, null, null, true, cancellationToken).ConfigureAwait(false);
        return response.Headers.TryGetValues("DAV", out var values)
            ? values.SelectMany(value => value.Split(',')).Select(value => value.Trim()).Where(value => value.Length > 0).ToList()
            : [];
    }

    /// <summary>
    /// Sends a propfind body naming the wanted properties. Hrefs in the answer resolve against the
    /// response's request URI, falling back to uri when none is set.
    /// </summary>
    private async Task<List<MultiStatusItem>> PropfindAsync(CalDavConnectionSettings settings, Uri uri, string depth, IEnumerable<XName> properties, CancellationToken cancellationToken)
    {
        var body = new XDocument(new XElement(Dav + "propfind",
            new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName),
            new XElement(Dav + "prop", properties.Select(name => new XElement(name)))));

        using var response = await SendAsync(settings, Propfind, uri, body, null, [("Depth", depth)], true, cancellationToken).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        return ParseMultiStatus(text, response.RequestMessage?.RequestUri ?? uri);
    }

    /// <summary>
    /// REPORTs always go to the calendar's own URI, and answer hrefs resolve against it.
    /// </summary>
    private async Task<List<MultiStatusItem>> ReportAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, XDocument body, string depth, CancellationToken cancellationToken)
    {
        var uri = Resolve(settings, calendar.RemoteCalendarId);
        using var response = await SendAsync(settings, Report, uri, body, null, [("Depth", depth)], true, cancellationToken).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        return ParseMultiStatus(text, uri);
    }

    /// <summary>
    /// The single path for every request. An XML body replaces any content argument and is written
    /// unindented. Headers are added without validation, so Depth or If-Match values pass as given.
    /// Headers are read before the body, so the body loads only when a caller reads it. Success
    /// statuses and those in acceptedFailures return the open response, which the caller must
    /// dispose; any other status throws.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(
        CalDavConnectionSettings settings,
        HttpMethod method,
        Uri uri,
        XDocument xmlBody,
        HttpContent content,
        IEnumerable<(string Name, string Value)> headers,
        bool useCredentials,
        CancellationToken cancellationToken,
        params HttpStatusCode[] acceptedFailures)
    {
        using var request = new HttpRequestMessage(method, uri);
        if (xmlBody is not null)
        {
            content = new StringContent(xmlBody.Declaration + xmlBody.ToString(SaveOptions.DisableFormatting), Encoding.UTF8);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/xml") { CharSet = "utf-8" };
        }

        request.Content = content;
        foreach (var (name, value) in headers ?? [])
            request.Headers.TryAddWithoutValidation(name, value);

        // A Bearer token wins over Basic; with no token and neither user name nor password, no
        // Authorization header is sent.
        if (useCredentials)
        {
            if (!string.IsNullOrWhiteSpace(settings.Authentication?.AccessToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", settings.Authentication.AccessToken);
            }
            else if (!string.IsNullOrEmpty(settings.Username) || !string.IsNullOrEmpty(settings.Password))
            {
                // Basic credentials are user:password in UTF-8, then Base64; a missing name or
                // password leaves that side empty.
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{settings.Username}:{settings.Password}"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            }
        }

        var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode || acceptedFailures.Contains(response.StatusCode))
        {
            return response;
        }

        // The failed response is disposed here because it is not handed back.
        using (response)
        {
            var status = (int)response.StatusCode;
            var errors = new List<string>();
            // The filter below lets cancellation during the body read propagate instead of being
            // swallowed.
            try
            {
                var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                var root = ParseXml(text).Root;
                // Only a DAV:error root counts; its child names in {namespace}local form, such as
                // {urn:ietf:params:xml:ns:caldav}max-resource-size, are what MapErrorMessage
                // matches.
                if (root is not null && root.Name == Dav + "error")
                    errors.AddRange(root.Elements().Select(element => element.Name.ToString()));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A body that is no DAV:error leaves the status alone to explain the failure.
            }

            throw new DavRequestException(status, MapErrorMessage(status, errors, response.ReasonPhrase), errors);
        }
    }

    /// <summary>
    /// The user-facing text of a refusal: the published limits and quota by name, else the HTTP status.
    /// </summary>
    internal static string MapErrorMessage(int status, IReadOnlyList<string> errors, string reason = null)
    {
        // Checks run in order, so a 413 or max-resource-size error wins over an attendee or quota
        // error in the same answer, and names compare without regard to case. Status 507 with no
        // error elements gives the quota message; 403 with reason Forbidden gives "HTTP 403
        // Forbidden".
        bool Has(string name) => errors.Contains(name, StringComparer.OrdinalIgnoreCase);

        if (status == 413 || Has("{urn:ietf:params:xml:ns:caldav}max-resource-size"))
            return Translator.DavError_ResourceTooLarge;
        if (Has("{urn:ietf:params:xml:ns:caldav}max-attendees-per-instance"))
            return Translator.DavError_TooManyAttendees;
        if (status == 507 || Has("{DAV:}quota-not-exceeded"))
            return Translator.DavError_QuotaExceeded;

        return string.IsNullOrWhiteSpace(reason) ? $"HTTP {status}" : $"HTTP {status} {reason}";
    }

    /// <summary>
    /// Blank text gives an empty document with no root, which ParseMultiStatus reads as no items;
    /// malformed XML becomes an invalid-response DavRequestException wrapping the parse error.
    /// </summary>
    private static XDocument ParseXml(string text)
    {
        try
        {
            return string.IsNullOrWhiteSpace(text) ? new XDocument() : XDocument.Parse(text);
        }
        catch (System.Xml.XmlException ex)
        {
            throw new DavRequestException(0, Translator.DavError_InvalidResponse, null, ex);
        }
    }

    private static List<MultiStatusItem> ParseMultiStatus(string text, Uri baseUri)
        => ParseMultiStatus(ParseXml(text), baseUri);

    /// <summary>
    /// Builds one item per DAV:response that has an href. Successful propstats merge their props
    /// into one element, 404 propstats are dropped as merely absent properties, and every other
    /// non-2xx propstat status is listed as failed. A response without its own status is taken as
    /// 200.
    /// </summary>
    private static List<MultiStatusItem> ParseMultiStatus(XDocument document, Uri baseUri)
    {
        var items = new List<MultiStatusItem>();
        foreach (var response in document.Root?.Elements(Dav + "response") ?? [])
        {
            var href = response.Element(Dav + "href")?.Value?.Trim();
            if (string.IsNullOrEmpty(href))
                continue;

            // A response-level status (no propstat) stands for the whole resource.
            var status = ParseStatus(response.Element(Dav + "status")?.Value);
            XElement properties = null;
            var failed = new List<int>();
            foreach (var propstat in response.Elements(Dav + "propstat"))
            {
                var propStatus = ParseStatus(propstat.Element(Dav + "status")?.Value);
                if (propStatus is >= 200 and < 300)
                {
                    properties ??= new XElement(Dav + "prop");
                    properties.Add(propstat.Element(Dav + "prop")?.Elements() ?? []);
                }
                else if (propStatus != 404)
                {
                    failed.Add(propStatus);
                }
            }

            // Hrefs become absolute against baseUri, the same form RemoteCalendarId holds, so
            // IsCollection can compare them.
            items.Add(new MultiStatusItem(new Uri(baseUri, href).AbsoluteUri, status == 0 ? 200 : status, properties, failed));
        }

        return items;
    }

    private static int ParseStatus(string statusLine)
    {
        // "HTTP/1.1 404 Not Found" gives 404.
        var parts = (statusLine ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Anything without a numeric second word, null included, gives 0, which callers read as no
        // status.
        return parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var code) ? code : 0;
    }

    /// <summary>
    /// Takes the first href only and makes it absolute; a missing or blank href gives null.
    /// </summary>
    private static string ReadHref(XElement properties, XName name, Uri baseUri)
    {
        var href = properties?.Element(name)?.Element(Dav + "href")?.Value?.Trim();
        return string.IsNullOrEmpty(href) ? null : new Uri(baseUri, href).AbsoluteUri;
    }

    /// <summary>
    /// All non-blank hrefs in document order, made absolute; a missing property gives an empty
    /// list.
    /// </summary>
    private static List<string> ReadHrefs(XElement properties, XName name, Uri baseUri)
        => (properties?.Element(name)?.Elements(Dav + "href") ?? [])
            .Select(href => href.Value.Trim())
            .Where(href => href.Length > 0)
            .Select(href => new Uri(baseUri, href).AbsoluteUri)
            .ToList();

    /// <summary>
    /// Compares ordinally after trimming trailing slashes, so /cal/work and /cal/work/ match while
    /// differently escaped forms do not.
    /// </summary>
    private static bool IsCollection(string href, CalDavCalendar calendar)
        => string.Equals(href?.TrimEnd('/'), calendar.RemoteCalendarId?.TrimEnd('/'), StringComparison.Ordinal);

    /// <summary>
    /// Relative hrefs resolve against the service URI; an absolute href is kept as it is, since new
    /// Uri returns the second argument unchanged when it is absolute.
    /// </summary>
    private static Uri Resolve(CalDavConnectionSettings settings, string href)
        => new(settings.ServiceUri, href);

    /// <summary>
    /// Null, blank or non-integer text gives null rather than 0.
    /// </summary>
    private static long? ParseLong(string value)
        => long.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;

    /// <summary>
    /// One parsed DAV:response: absolute href, status, merged successful props (null when there are
    /// none) and the failed propstat statuses.
    /// </summary>
    private sealed record MultiStatusItem(string Href, int Status, XElement Properties, List<int> FailedStatuses);
}
