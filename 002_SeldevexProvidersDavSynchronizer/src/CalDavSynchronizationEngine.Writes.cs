using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Interfaces;
using Seldevex.Services;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavSynchronizationEngine : ICalDavSynchronizationEngine, ICalDavInvitationEngine
{
    private static readonly ILogger Logger = Log.ForContext<CalDavSynchronizationEngine>();

    /// <summary>
    /// How long a discovered calendar home is used before the account is discovered again.
    /// </summary>
    internal static readonly TimeSpan DiscoveryLifetime = TimeSpan.FromDays(1);

    /// <summary>
    /// The window of events a write context expands a calendar resource over.
    /// </summary>
    private static readonly TimeSpan PastWindow = TimeSpan.FromDays(365);
    private static readonly TimeSpan FutureWindow = TimeSpan.FromDays(2 * 365);

    /// <summary>
    /// The collection's change token: the CTag, else the DAV:sync-token; empty when the server gives neither.
    /// </summary>
    internal static string BuildServerToken(CalDavCalendar collection)
        => !string.IsNullOrWhiteSpace(collection?.CTag) ? collection.CTag
            : collection?.SyncToken ?? string.Empty;

    /// <summary>
    /// The key of a resource href: scheme and authority lower-cased, path unescaped, so the same resource
    /// written relative, absolute or escaped differently gives one key.
    /// </summary>
    internal static string ResourceKey(string href)
    {
        if (string.IsNullOrWhiteSpace(href))
            return string.Empty;

        var value = href.Trim();
        return Uri.TryCreate(value, UriKind.Absolute, out var uri)
            ? uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant() + Uri.UnescapeDataString(uri.AbsolutePath)
            : Uri.UnescapeDataString(value);
    }

    /// <summary>
    /// The connection and remote calendar a write to the local calendar goes to.
    /// </summary>
    private async Task<(CalDavConnectionSettings Connection, CalDavCalendar Calendar)> ResolveWriteContextAsync(MailAccount account, Guid calendarId, CancellationToken cancellationToken)
    {
        var calendar = await _calendarService.GetAccountCalendarAsync(calendarId).ConfigureAwait(false);
        if (calendar is null || string.IsNullOrWhiteSpace(calendar.RemoteCalendarId))
            throw new InvalidOperationException($"Calendar {calendarId} has no CalDAV collection.");

        var connection = await CalDavConnection
            .CreateRequiredSettingsAsync(account, _autoDiscoveryService, _davEndpoints, cancellationToken, _oauthAuthenticationProvider)
            .ConfigureAwait(false);
        return (connection, new CalDavCalendar { RemoteCalendarId = calendar.RemoteCalendarId });
    }

    /// <summary>
    /// The calendar, server state and expansion window of the item's calendar; null when the calendar
    /// is gone or has no collection.
    /// </summary>
    private async Task<CalendarContext> CreateWriteContextAsync(MailAccount account, CalendarItem item, CancellationToken cancellationToken)
    {
        var calendar = await _calendarService.GetAccountCalendarAsync(item.CalendarId).ConfigureAwait(false);
        if (calendar is null || string.IsNullOrWhiteSpace(calendar.RemoteCalendarId))
            return null;

        var state = await _stateStore.GetAsync(account.Id, cancellationToken).ConfigureAwait(false);
        var now = DateTimeOffset.UtcNow;
        return new CalendarContext(account, calendar, state.FindCalendar(calendar.RemoteCalendarId), now - PastWindow, now + FutureWindow);
    }

    /// <summary>
    /// The stored server copy of the item's resource; a write without one would replace the server's
    /// object blindly, so it fails instead.
    /// </summary>
    private async Task<CalDavResourceSnapshot> RequireResourceSnapshotAsync(MailAccount account, CalendarItem item)
    {
        var snapshot = await _changeProcessor.GetCalendarItemIcsAsync(account.Id, item.CalendarId, item.Id).ConfigureAwait(false);
        if (snapshot is null || string.IsNullOrWhiteSpace(snapshot.ExactHref) || string.IsNullOrWhiteSpace(snapshot.IcsContent))
            throw new InvalidOperationException("The CalDAV event has no stored server copy. Synchronize the calendar and retry.");

        return snapshot;
    }

    /// <summary>
    /// Stores the written copy for every item of the series, because they all share the resource.
    /// </summary>
    private async Task SaveSeriesSnapshotAsync(MailAccount account, CalendarItem item, string exactHref, string eTag, string icsContent)
    {
        var items = new Dictionary<Guid, string> { [item.Id] = item.RemoteEventId };
        var parentId = item.IsRecurringChild
            ? item.RecurringCalendarItemId
            : item.IsRecurringParent ? item.Id : null;
        if (parentId is not null)
        {
            var parent = await _calendarService.GetCalendarItemAsync(parentId.Value).ConfigureAwait(false);
            if (parent is not null)
                items.TryAdd(parent.Id, parent.RemoteEventId);

            foreach (var child in await _calendarService.GetRecurringChildrenAsync(parentId.Value).ConfigureAwait(false) ?? [])
                items.TryAdd(child.Id, child.RemoteEventId);
        }

        foreach (var (itemId, remoteEventId) in items)
        {
            await _changeProcessor
                .SaveCalendarItemIcsAsync(account.Id, item.CalendarId, itemId, remoteEventId, exactHref, eTag, icsContent)
                .ConfigureAwait(false);
        }
    }

    private async Task<IReadOnlyList<CalendarIcsShadow>> LoadShadowsAsync(CalendarContext context)
        => await _changeProcessor.GetCalendarIcsShadowsAsync(context.Account.Id, context.Calendar.Id).ConfigureAwait(false)
           ?? Array.Empty<CalendarIcsShadow>();

    /// <summary>
    /// Stores the events of one resource locally with the resource's copy. Each applied remote id is
    /// added to <paramref name="appliedRemoteEventIds"/>; with <paramref name="removeMissing"/> the local
    /// items stored under the same resource that the resource no longer holds are deleted.
    /// </summary>
    private async Task ApplyExpandedEventsAsync(
        CalendarContext context,
        IReadOnlyList<CalendarIcsShadow> shadows,
        string exactHref,
        string eTag,
        string icsContent,
        IReadOnlyList<CalDavCalendarEvent> remoteEvents,
        HashSet<string> appliedRemoteEventIds,
        bool removeMissing)
    {
        var identity = await GetUserIdentityAsync(context.Account, CancellationToken.None).ConfigureAwait(false);
        var applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var remoteEvent in remoteEvents)
        {
            if (string.IsNullOrWhiteSpace(remoteEvent.RemoteEventId))
                continue;

            var existing = await _calendarService.GetCalendarItemAsync(context.Calendar.Id, remoteEvent.RemoteEventId).ConfigureAwait(false);
            ApplyImportedResponseStatus(remoteEvent, identity);
            await _changeProcessor.ManageCalendarEventAsync(remoteEvent, context.Calendar, context.Account).ConfigureAwait(false);

            var local = await _calendarService.GetCalendarItemAsync(context.Calendar.Id, remoteEvent.RemoteEventId).ConfigureAwait(false);
            if (local is not null)
            {
                await _changeProcessor
                    .SaveCalendarItemIcsAsync(context.Account.Id, context.Calendar.Id, local.Id, remoteEvent.RemoteEventId, exactHref, eTag, icsContent)
                    .ConfigureAwait(false);
                await SeedDefaultRemindersAsync(context, existing, local, remoteEvent, icsContent).ConfigureAwait(false);
            }

            applied.Add(remoteEvent.RemoteEventId);
            appliedRemoteEventIds.Add(remoteEvent.RemoteEventId);
        }

        if (!removeMissing)
            return;

        var key = ResourceKey(exactHref);
        foreach (var shadow in shadows.Where(shadow => ResourceKey(shadow.ExactHref) == key && !applied.Contains(shadow.RemoteEventId ?? string.Empty)))
            await _changeProcessor.DeleteCalendarItemAsync(shadow.CalendarItemId).ConfigureAwait(false);
    }

    /// <summary>
    /// The server's copy after a write: read back by GET, or the sent text with the returned ETag when
    /// the server does not return the resource.
    /// </summary>
    private async Task<CalDavResourceSnapshot> ReadBackWriteAsync(CalDavConnectionSettings connection, CalDavWriteResult result, string icsContent, CancellationToken cancellationToken)
    {
        var resource = await _client.GetEventResourceAsync(connection, result.ExactHref, cancellationToken).ConfigureAwait(false);
        if (resource is null || resource.IsDeleted || string.IsNullOrWhiteSpace(resource.IcsContent))
            return new CalDavResourceSnapshot { ExactHref = result.ExactHref, ETag = result.ETag, IcsContent = icsContent };

        return new CalDavResourceSnapshot
        {
            ExactHref = string.IsNullOrWhiteSpace(resource.ExactHref) ? result.ExactHref : resource.ExactHref,
            ETag = string.IsNullOrWhiteSpace(resource.ETag) ? result.ETag : resource.ETag,
            IcsContent = resource.IcsContent
        };
    }

    /// <summary>
    /// Writes the answered copy of an invitation: over the stored resource of <paramref name="existingItem"/>
    /// conditionally on its ETag, or as a new resource named after <paramref name="uid"/> that replaces nothing.
    /// </summary>
    internal async Task<(CalDavResourceSnapshot Previous, CalDavResourceSnapshot Written)> WriteInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem existingItem, string uid, Func<string, string> createContent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(createContent);

        var (connection, calendar) = await ResolveWriteContextAsync(account, calendarId, cancellationToken).ConfigureAwait(false);
        using var _ = await CalDavConnection.LockCalendarAsync(calendarId, cancellationToken).ConfigureAwait(false);

        var previous = existingItem is null ? null : await RequireResourceSnapshotAsync(account, existingItem).ConfigureAwait(false);
        var item = existingItem ?? new CalendarItem { CalendarId = calendarId, RemoteEventId = uid };
        var icsContent = createContent(previous?.IcsContent);
        icsContent = await PrepareOutgoingIcsAsync(account, item, calendar, previous, icsContent, cancellationToken).ConfigureAwait(false);

        var result = await _client.UpsertCalendarEventAsync(connection, calendar, new CalDavWriteRequest
        {
            RemoteEventId = existingItem?.RemoteEventId.GetProviderRemoteEventId() ?? uid,
            ExactHref = previous?.ExactHref,
            ETag = previous?.ETag,
            IcsContent = icsContent,
            CreateOnly = previous is null
        }, cancellationToken).ConfigureAwait(false);

        await RecordQuotaUsageAsync(account, calendar, previous, icsContent, cancellationToken).ConfigureAwait(false);
        var written = await ReadBackWriteAsync(connection, result, icsContent, cancellationToken).ConfigureAwait(false);
        return (previous, written);
    }

    /// <summary>
    /// Undoes <see cref="WriteInvitationCopyAsync"/>: the earlier copy goes back, or the new resource is deleted.
    /// </summary>
    internal Task RevertInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem existingItem, CalDavResourceSnapshot previous, CalDavResourceSnapshot written, string uid, CancellationToken cancellationToken)
        => RollbackWriteAsync(account, calendarId, previous, written, existingItem, uid, cancellationToken);

    /// <summary>
    /// Sets the local status of an imported event from the account owner's PARTSTAT in it.
    /// </summary>
    internal void ApplyImportedResponseStatus(CalDavCalendarEvent remoteEvent, CalDavUserIdentity identity)
    {
        if (remoteEvent?.Item is null || identity is null)
            return;

        var own = remoteEvent.Attendees?.FirstOrDefault(attendee => identity.IsUser(attendee.Email));
        if (own is not null)
            remoteEvent.Item.Status = MapParticipationToResponse(own.AttendenceStatus);
    }

    /// <summary>
    /// Deletes the event's resource on the server and then its local items, series children first.
    /// </summary>
    public async Task DeleteEventAsync(MailAccount account, CalendarItem calendarItem, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(calendarItem);

        var (connection, _) = await ResolveWriteContextAsync(account, calendarItem.CalendarId, cancellationToken).ConfigureAwait(false);
        using (await CalDavConnection.LockCalendarAsync(calendarItem.CalendarId, cancellationToken).ConfigureAwait(false))
        {
            var snapshot = await _changeProcessor.GetCalendarItemIcsAsync(account.Id, calendarItem.CalendarId, calendarItem.Id).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(snapshot?.ExactHref))
                await _client.DeleteCalendarEventAsync(connection, snapshot.ExactHref, snapshot.ETag, cancellationToken).ConfigureAwait(false);

            var parentId = calendarItem.IsRecurringChild ? calendarItem.RecurringCalendarItemId!.Value : calendarItem.Id;
            foreach (var child in await _calendarService.GetRecurringChildrenAsync(parentId).ConfigureAwait(false) ?? [])
                await _changeProcessor.DeleteCalendarItemAsync(child.Id).ConfigureAwait(false);

            await _changeProcessor.DeleteCalendarItemAsync(parentId).ConfigureAwait(false);
        }
    }

    private sealed record AttachmentResource(string ExactHref, string ETag, string IcsContent);

    /// <summary>
    /// The default alarms of a calendar for timed and all-day events.
    /// </summary>
    internal sealed record DefaultAlarmSet(IReadOnlyList<CalDavDefaultAlarm> DateTime, IReadOnlyList<CalDavDefaultAlarm> Date)
    {
        public IReadOnlyList<CalDavDefaultAlarm> For(bool isAllDay) => isAllDay ? Date : DateTime;
    }

    /// <summary>
    /// One calendar being written or imported: its account, local calendar, server state and the window
    /// its resources are expanded over.
    /// </summary>
    private sealed class CalendarContext(MailAccount account, AccountCalendar calendar, CalDavCalendarState calendarState, DateTimeOffset periodStartUtc, DateTimeOffset periodEndUtc)
    {
        public MailAccount Account { get; } = account;
        public AccountCalendar Calendar { get; } = calendar;
        public CalDavCalendarState CalendarState { get; } = calendarState;
        public DateTimeOffset PeriodStartUtc { get; } = periodStartUtc;
        public DateTimeOffset PeriodEndUtc { get; } = periodEndUtc;
    }
}
