using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Serilog;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Integration.Processors;
using Seldevex.Core.Interfaces;
using Seldevex.Core.Synchronizers.CalDav;
using Seldevex.Services;
using Seldevex.Services.Interfaces;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavSynchronizationEngine : ICalDavSynchronizationEngine, ICalDavInvitationEngine
{
    internal const string ManagedAttachmentsCapability = "calendar-managed-attachments";
    internal const long MaximumAttachmentDownloadBytes = 100L * 1024 * 1024;
    internal const long MaximumAttachmentUploadBytes = 50L * 1024 * 1024;
    internal const int DownloadBatchSize = 50;

    private const int ConcurrentDownloads = 4;
    private const int MaximumSyncPages = 100;

    private readonly ICalDavClient _client;
    private readonly ICalDavChangeProcessor _changeProcessor;
    private readonly ICalendarService _calendarService;
    private readonly IAutoDiscoveryService _autoDiscoveryService;
    private readonly ICalDavStateStore _stateStore;
    private readonly IDavOAuthAuthenticationProvider? _oauthAuthenticationProvider;
    private readonly ConditionalWeakTable<CalendarItem, IReadOnlyList<CalDavDefaultAlarm>> _pendingDefaultAlarms = new();
    private readonly ConditionalWeakTable<CalendarContext, DefaultAlarmSet> _contextDefaultAlarms = new();
    private readonly DavEndpointCache _davEndpoints;
    private readonly IMailProviderRegistry _providers;
    internal const string CalDavErrorNamespace = "urn:ietf:params:xml:ns:caldav";

    public CalDavSynchronizationEngine(
        ICalDavClient client,
        ICalDavChangeProcessor changeProcessor,
        ICalendarService calendarService,
        IAutoDiscoveryService autoDiscoveryService,
        DavEndpointCache davEndpoints,
        IMailProviderRegistry providers,
        ICalDavStateStore? stateStore = null,
        IDavOAuthAuthenticationProvider? oauthAuthenticationProvider = null)
    {
        _davEndpoints = davEndpoints ?? throw new ArgumentNullException(nameof(davEndpoints));
        _providers = providers ?? throw new ArgumentNullException(nameof(providers));
        _oauthAuthenticationProvider = oauthAuthenticationProvider;
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _changeProcessor = changeProcessor ?? throw new ArgumentNullException(nameof(changeProcessor));
        _calendarService = calendarService ?? throw new ArgumentNullException(nameof(calendarService));
        _autoDiscoveryService = autoDiscoveryService ?? throw new ArgumentNullException(nameof(autoDiscoveryService));
        _stateStore = stateStore ?? new TransientCalDavStateStore();
    }

    public async Task DownloadAttachmentAsync(
        MailAccount account,
        CalendarItem item,
        CalendarAttachment attachment,
        string localFilePath,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(attachment);
        ArgumentException.ThrowIfNullOrWhiteSpace(localFilePath);

        var directory = Path.GetDirectoryName(Path.GetFullPath(localFilePath));
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // A previous download that still exists on disk is reused instead of contacting the
        // server, and the record is pointed at the new path.
        if (attachment.IsDownloaded
            && !string.IsNullOrWhiteSpace(attachment.LocalFilePath)
            && File.Exists(attachment.LocalFilePath))
        {
            // Identical storage paths cannot be copied; the file is already at the destination.
            if (!PathsEqual(attachment.LocalFilePath, localFilePath))
            {
                File.Copy(attachment.LocalFilePath, localFilePath, overwrite: true);
            }

            await _calendarService.MarkAttachmentDownloadedAsync(attachment.Id, localFilePath).ConfigureAwait(false);
            return;
        }

        var snapshot = await _changeProcessor
            .GetCalendarItemIcsAsync(account.Id, item.CalendarId, item.Id)
            .ConfigureAwait(false);
        // The embedded data is looked up in the stored event copy by ordinal match of the remote
        // attachment id; with no stored copy the attachment is fetched by URI.
        var inlineAttachment = string.IsNullOrWhiteSpace(snapshot?.IcsContent)
            ? null
            : _client.ReadEventAttachments(snapshot.IcsContent, item.RemoteEventId)
                .FirstOrDefault(value => string.Equals(
                    value.RemoteAttachmentId, attachment.RemoteAttachmentId, StringComparison.Ordinal));

        // The download is written to a ".part" sibling and only moved over the destination once
        // complete, so a failed or cancelled download never leaves a truncated file at the final
        // path.
        var partialPath = localFilePath + ".part";
        try
        {
            if (inlineAttachment?.InlineData is not null)
            {
                await File.WriteAllBytesAsync(partialPath, inlineAttachment.InlineData, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                var attachmentUri = ResolveAttachmentUri(
                    inlineAttachment?.Uri,
                    attachment.RemoteAttachmentId,
                    snapshot?.ExactHref)
                    ?? throw new InvalidOperationException(
                        "The CalDAV attachment is no longer part of the stored event. Synchronize the calendar and retry.");

                var (connection, calendar) = await ResolveWriteContextAsync(account, item.CalendarId, cancellationToken).ConfigureAwait(false);
                var state = await _stateStore.GetAsync(account.Id, cancellationToken).ConfigureAwait(false);
                var useCredentials = IsAccountOrigin(
                    attachmentUri, connection.ServiceUri, state, calendar.RemoteCalendarId, snapshot?.ExactHref);
                // Credentials are sent only to the account's own origin. Any other host gets an
                // anonymous request, and that is only allowed over HTTPS.
                if (!useCredentials && attachmentUri.Scheme != Uri.UriSchemeHttps)
                {
                    throw new NotSupportedException("Calendar attachments from other servers are only downloaded over HTTPS.");
                }

                await using (var destination = new FileStream(partialPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
                {
                    await _client
                        .DownloadAttachmentAsync(connection, attachmentUri, useCredentials, destination, MaximumAttachmentDownloadBytes, cancellationToken)
                        .ConfigureAwait(false);
                }

                Logger.Information(
                    "Downloaded CalDAV attachment {AttachmentId} of {CalendarItemId} ({Origin} origin)",
                    attachment.Id, item.Id, useCredentials ? "account" : "foreign");
            }

            File.Move(partialPath, localFilePath, overwrite: true);
        }
        catch
        {
            // Any failure, cancellation included, removes the partial file before rethrowing; the
            // attachment is then not marked downloaded.
            TryDeleteFile(partialPath);
            throw;
        }

        await _calendarService.MarkAttachmentDownloadedAsync(attachment.Id, localFilePath).ConfigureAwait(false);
    }

    private async Task ApplyAttachmentChangesAsync(
        MailAccount account,
        CalendarItem item,
        IReadOnlyList<CalendarEventComposeAttachmentDraft>? attachments,
        bool isNewEvent,
        CancellationToken cancellationToken)
    {
        // A null list means attachments were not edited. A new event with no drafts has nothing to
        // add or remove.
        if (attachments is null || isNewEvent && attachments.Count == 0)
        {
            return;
        }

        var existing = isNewEvent
            ? []
            : await _calendarService.GetAttachmentsAsync(item.Id).ConfigureAwait(false) ?? [];
        var wantedIds = attachments.Select(draft => draft.Id).ToHashSet();

        // New drafts are the ones the composer stored for this event; stored rows without a
        // matching draft were removed in the composer and are removed from the server here.
        var uploads = attachments.Where(draft => !existing.Any(row => row.Id == draft.Id)).ToList();
        var removals = existing.Where(row => !wantedIds.Contains(row.Id)).ToList();
        if (uploads.Count == 0 && removals.Count == 0)
        {
            return;
        }

        var serverState = await _stateStore.GetAsync(account.Id, cancellationToken).ConfigureAwait(false);
        // Without the managed-attachments capability no changes are sent; the edits are logged and
        // dropped.
        if (!serverState.HasDavCapability(ManagedAttachmentsCapability))
        {
            Logger.Warning(
                "CalDAV server of {AccountName} does not support managed attachments; {UploadCount} added and {RemovalCount} removed attachments of {RemoteEventId} are ignored",
                account.Name, uploads.Count, removals.Count, item.RemoteEventId);
            return;
        }

        var (connection, calendar) = await ResolveWriteContextAsync(account, item.CalendarId, cancellationToken).ConfigureAwait(false);
        // The calendar lock serializes edits of this calendar, so each conditional write below
        // uses the ETag returned by the previous one rather than a stale one.
        using var calendarLock = await CalDavConnection
            .LockCalendarAsync(item.CalendarId, cancellationToken)
            .ConfigureAwait(false);

        // The snapshot is read after taking the lock so its ETag reflects the latest committed
        // state.
        var snapshot = await RequireResourceSnapshotAsync(account, item).ConfigureAwait(false);
        var resource = new AttachmentResource(snapshot.ExactHref, snapshot.ETag, snapshot.IcsContent);
        var changed = false;

        // Uploads and removals chain the resource: each successful step returns the new href, ETag
        // and content, which the next step must use. A failed step keeps the previous resource and
        // the rest continue.
        foreach (var draft in uploads)
        {
            try
            {
                var next = await UploadAttachmentAsync(connection, item, resource, draft, cancellationToken).ConfigureAwait(false);
                if (next is null) continue;
                resource = next; changed = true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Logger.Error(ex, "Could not upload attachment {FileName} to CalDAV event {RemoteEventId}", draft.FileName, item.RemoteEventId);
            }
        }
        foreach (var row in removals)
        {
            try
            {
                var next = await RemoveAttachmentAsync(connection, calendar, item, resource, row, cancellationToken).ConfigureAwait(false);
                if (next is null) continue;
                resource = next; changed = true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Logger.Error(ex, "Could not remove attachment {FileName} from CalDAV event {RemoteEventId}", row.FileName, item.RemoteEventId);
            }
        }
        // The stored copy and attachment rows are rewritten only when at least one server change
        // succeeded.
        if (!changed) return;
        await SaveSeriesSnapshotAsync(account, item, resource.ExactHref, resource.ETag, resource.IcsContent).ConfigureAwait(false);
        await SaveSeriesAttachmentRowsAsync(item, resource.IcsContent).ConfigureAwait(false);
    }

    private async Task<AttachmentResource?> UploadAttachmentAsync(
        CalDavConnectionSettings connection,
        CalendarItem item,
        AttachmentResource resource,
        CalendarEventComposeAttachmentDraft draft,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(draft.FilePath) || !File.Exists(draft.FilePath))
        {
            Logger.Warning("Attachment file of {RemoteEventId} is missing and was not uploaded", item.RemoteEventId);
            return null;
        }

        var length = new FileInfo(draft.FilePath).Length;
        // Files above 50 MiB, for example 60,000,000 bytes, are skipped with a warning rather than
        // failing the other attachments.
        if (length > MaximumAttachmentUploadBytes)
        {
            Logger.Warning("Attachment of {RemoteEventId} is {Size} bytes, above the upload limit, and was not uploaded", item.RemoteEventId, length);
            return null;
        }

        var fileName = string.IsNullOrWhiteSpace(draft.FileName) ? Path.GetFileName(draft.FilePath) : draft.FileName;
        var content = await File.ReadAllBytesAsync(draft.FilePath, cancellationToken).ConfigureAwait(false);
        var result = await _client
            .AddManagedAttachmentAsync(
                connection, resource.ExactHref, resource.ETag, fileName,
                MimeTypes.GetMimeType(fileName), content, cancellationToken)
            .ConfigureAwait(false);

        // When the server omits the managed id or the resource state, the resource is read back
        // and diffed against the source here.
        var readBack = await ReadBackAsync(connection, resource.ExactHref, result.ETag, result.IcsContent, cancellationToken).ConfigureAwait(false);
        var managedId = string.IsNullOrWhiteSpace(result.ManagedId)
            ? FindNewManagedId(resource.IcsContent, readBack.IcsContent, item.RemoteEventId, fileName)
            : result.ManagedId;
        Logger.Information("Uploaded managed attachment {ManagedId} to CalDAV event {RemoteEventId}", managedId, item.RemoteEventId);
        return readBack;
    }

    private async Task<AttachmentResource?> RemoveAttachmentAsync(
        CalDavConnectionSettings connection,
        CalDavCalendar calendar,
        CalendarItem item,
        AttachmentResource resource,
        CalendarAttachment row,
        CancellationToken cancellationToken)
    {
        var managedId = row.RemoteAttachmentId ?? string.Empty;
        var isManaged = !string.IsNullOrWhiteSpace(managedId)
            && _client.ReadEventAttachments(resource.IcsContent, item.RemoteEventId)
                .Any(value => string.Equals(value.ManagedId, managedId, StringComparison.Ordinal));
        if (!isManaged)
        {
            Logger.Information(
                "Attachment {AttachmentId} of {RemoteEventId} is not a managed attachment and was not removed",
                row.Id, item.RemoteEventId);
            return null;
        }

        var result = await _client
            .RemoveManagedAttachmentAsync(connection, resource.ExactHref, resource.ETag, managedId, cancellationToken)
            .ConfigureAwait(false);
        var updated = await ReadBackAsync(connection, resource.ExactHref, result.ETag, result.IcsContent, cancellationToken).ConfigureAwait(false);
        if (!HasManagedAttachment(updated.IcsContent, item.RemoteEventId, managedId))
        {
            return updated;
        }

        // The server kept the attachment: rewrite the resource without it through a conditional
        // PUT instead.
        Logger.Information("CalDAV server kept managed attachment {ManagedId} after attachment-remove; removing it with PUT", managedId);
        var icsContent = CalDavAttachmentIcs.RemoveManagedAttachments(updated.IcsContent, [managedId]);
        var write = await _client
            .UpsertCalendarEventAsync(
                connection, calendar,
                new CalDavWriteRequest
                {
                    RemoteEventId = item.RemoteEventId.GetProviderRemoteEventId(),
                    ExactHref = updated.ExactHref,
                    ETag = updated.ETag,
                    IcsContent = icsContent
                },
                cancellationToken)
            .ConfigureAwait(false);
        // Without an ETag from the PUT the resource is fetched again; passing empty values forces
        // ReadBackAsync to hit the server.
        updated = string.IsNullOrWhiteSpace(write.ETag)
            ? await ReadBackAsync(connection, updated.ExactHref, string.Empty, string.Empty, cancellationToken).ConfigureAwait(false)
            : new AttachmentResource(updated.ExactHref, write.ETag, icsContent);
        return updated;
    }

    private async Task<AttachmentResource> ReadBackAsync(
        CalDavConnectionSettings connection,
        string exactHref,
        string eTag,
        string icsContent,
        CancellationToken cancellationToken)
    {
        // The server's response is used only when it carries both ETag and content; otherwise the
        // resource is fetched.
        if (!string.IsNullOrWhiteSpace(eTag) && !string.IsNullOrWhiteSpace(icsContent))
        {
            return new AttachmentResource(exactHref, eTag, icsContent);
        }

        var resource = await _client.GetEventResourceAsync(connection, exactHref, cancellationToken).ConfigureAwait(false);
        if (resource is null || resource.IsDeleted || string.IsNullOrWhiteSpace(resource.IcsContent))
        {
            // A missing, deleted or empty resource aborts the remaining attachment changes for
            // this event.
            throw new InvalidOperationException("The CalDAV event disappeared while its attachments were changed.");
        }

        // Href and ETag fall back to the known values when the fetched resource omits them.
        return new AttachmentResource(
            string.IsNullOrWhiteSpace(resource.ExactHref) ? exactHref : resource.ExactHref,
            string.IsNullOrWhiteSpace(resource.ETag) ? eTag : resource.ETag,
            resource.IcsContent);
    }

    /// <summary>
    /// All instances of a recurring series share one calendar resource, so the parent and every
    /// stored override get their rows rebuilt from the same content, each filtered by its own
    /// remote event id.
    /// </summary>
    private async Task SaveSeriesAttachmentRowsAsync(CalendarItem item, string icsContent)
    {
        // The edited item is always included, even when it is neither parent nor child.
        var rows = new Dictionary<Guid, string> { [item.Id] = item.RemoteEventId };
        var parentId = item.IsRecurringChild
            ? item.RecurringCalendarItemId
            : item.IsRecurringParent ? item.Id : null;
        if (parentId is not null)
        {
            var parent = await _calendarService.GetCalendarItemAsync(parentId.Value).ConfigureAwait(false);
            if (parent is not null)
            {
                rows.TryAdd(parent.Id, parent.RemoteEventId);
            }

            var overrides = await _calendarService.GetRecurringChildrenAsync(parentId.Value).ConfigureAwait(false);
            foreach (var child in overrides ?? [])
            {
                rows.TryAdd(child.Id, child.RemoteEventId);
            }
        }

        foreach (var (rowId, remoteId) in rows)
        {
            await CalDavAttachmentRows
                .ReplaceAsync(_calendarService, rowId, _client.ReadEventAttachments(icsContent, remoteId), string.Empty, false)
                .ConfigureAwait(false);
        }
    }

    private bool HasManagedAttachment(string? icsContent, string remoteEventId, string managedId)
        => _client.ReadEventAttachments(icsContent, remoteEventId)
            .Any(value => string.Equals(value.ManagedId, managedId, StringComparison.Ordinal));

    private string FindNewManagedId(
        string? previousIcs, string? currentIcs, string remoteEventId, string fileName)
    {
        var previous = _client.ReadEventAttachments(previousIcs, remoteEventId)
            .Select(value => value.ManagedId)
            .ToHashSet(StringComparer.Ordinal);
        var added = _client.ReadEventAttachments(currentIcs, remoteEventId)
            .Where(value => !string.IsNullOrWhiteSpace(value.ManagedId) && !previous.Contains(value.ManagedId))
            .ToList();
        // A new managed id whose file name matches exactly is preferred; otherwise the first new
        // id is taken, and an empty string is returned when none was added.
        var match = added.FirstOrDefault(value => string.Equals(value.FileName, fileName, StringComparison.Ordinal))
            ?? added.FirstOrDefault();
        return match?.ManagedId ?? string.Empty;
    }

    private static Uri? ResolveAttachmentUri(string? sourceUri, string? remoteAttachmentId, string? resourceHref)
    {
        foreach (var candidate in new[] { sourceUri, remoteAttachmentId })
        {
            // "inline:" identifiers name embedded data, not a location, so they cannot be fetched
            // and are skipped.
            if (string.IsNullOrWhiteSpace(candidate) || candidate.StartsWith("inline:", StringComparison.Ordinal))
            {
                continue;
            }

            if (Uri.TryCreate(candidate, UriKind.Absolute, out var absolute)
                && (absolute.Scheme == Uri.UriSchemeHttps || absolute.Scheme == Uri.UriSchemeHttp))
            {
                return absolute;
            }

            // Only the attachment's own URI may be relative; it resolves against the resource
            // href, so "att/1" under an absolute event href becomes a sibling of the event. The
            // stored remote id is never resolved this way.
            if (ReferenceEquals(candidate, sourceUri) && Uri.TryCreate(resourceHref, UriKind.Absolute, out var baseUri)
                && Uri.TryCreate(baseUri, candidate, out var property))
            {
                return property;
            }
        }

        return null;
    }

    // True when the target shares scheme, host and port with the service URI or with one of
    // the account's known DAV addresses, so it is served under the account's DAV authentication.
    internal static bool IsAccountOrigin(
        Uri target, Uri? serviceUri, CalDavAccountState? state, string? remoteCalendarId, string? resourceHref)
    {
        var origins = new List<Uri>();
        if (serviceUri is not null)
        {
            origins.Add(serviceUri);
        }

        // The calendar home, principal, calendar and resource hrefs are all candidate origins
        // because they can sit on a different host than the service URI. Entries that are empty,
        // relative or not HTTP are skipped.
        var addresses = new List<string>(state?.CalendarHomeHrefs ?? []);
        addresses.Add(state?.PrincipalHref);
        addresses.Add(remoteCalendarId);
        addresses.Add(resourceHref);
        foreach (var address in addresses)
        {
            if (!string.IsNullOrWhiteSpace(address)
                && Uri.TryCreate(address, UriKind.Absolute, out var origin)
                && origin.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                origins.Add(origin);
            }
        }

        // Scheme, host and port must all match; the same host on another port or over plain HTTP
        // counts as a foreign origin and receives no credentials.
        return origins.Any(origin =>
            string.Equals(origin.Scheme, target.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(origin.Host, target.Host, StringComparison.OrdinalIgnoreCase)
            && origin.Port == target.Port);
    }

    /// <summary>
    /// Paths are compared ordinally after normalization, so case differences count as different
    /// paths even on case-insensitive file systems.
    /// </summary>
    private static bool PathsEqual(string left, string right)
        => string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.Ordinal);

    /// <summary>
    /// Cleanup failures are only logged so they never hide the original exception.
    /// </summary>
    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Logger.Debug(ex, "Could not delete a partial attachment download");
        }
    }
}
