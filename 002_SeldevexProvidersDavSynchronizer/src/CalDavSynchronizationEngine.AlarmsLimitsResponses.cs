using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.CardDav;
using Seldevex.Core.Synchronizers.CalDav;
using Seldevex.Core.Integration.Processors;
using Seldevex.Services;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavSynchronizationEngine : ICalDavSynchronizationEngine, Seldevex.Core.Interfaces.ICalDavInvitationEngine
{
    /// <summary>
    /// The default alarms for timed and all-day events: the calendar's own properties,
    /// falling back to the account's.
    /// </summary>
    internal static DefaultAlarmSet ResolveDefaultAlarms(CalDavAccountState state, CalDavCalendarState? calendarState)
        => new(
            CalendarIcsBuilder.ParseDefaultAlarms(calendarState?.DefaultAlarmVEventDateTime ?? state.DefaultAlarmVEventDateTime),
            CalendarIcsBuilder.ParseDefaultAlarms(calendarState?.DefaultAlarmVEventDate ?? state.DefaultAlarmVEventDate));

    /// <summary>
    /// Saves the calendar's default alarms as reminder rows for a newly imported event
    /// that carries no alarms of its own.
    /// </summary>
    private async Task SeedDefaultRemindersAsync(CalendarContext context, CalendarItem? existingLocalItem, CalendarItem localItem, CalDavCalendarEvent remoteEvent, string icsContent)
    {
        // An existing local item, remote reminders or any VALARM text in the object means the
        // event already has its alarm choice, so defaults must not be added on top.
        if (existingLocalItem is not null ||
            remoteEvent.Reminders?.Count > 0 ||
            (!string.IsNullOrEmpty(icsContent) &&
             icsContent.Contains("BEGIN:VALARM", StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        // Default alarms are resolved once per context and reused for every event imported through
        // it, avoiding a state read per event.
        if (!_contextDefaultAlarms.TryGetValue(context, out var alarms))
        {
            var state = await _stateStore.GetAsync(context.Account.Id).ConfigureAwait(false);
            alarms = ResolveDefaultAlarms(state, context.CalendarState);
            _contextDefaultAlarms.AddOrUpdate(context, alarms);
        }

        var rows = CreateReminderRows(alarms.For(localItem.IsAllDayEvent), localItem.Id);
        // No defaults configured means no rows and no save call.
        if (rows.Count == 0)
        {
            return;
        }

        await _calendarService.SaveRemindersAsync(localItem.Id, rows).ConfigureAwait(false);
    }

    /// <summary>
    /// For a new event without reminders, resolves the calendar's default alarms,
    /// remembers them for the outgoing object and returns them as reminder rows.
    /// </summary>
    private async Task<List<Reminder>?> ApplyDefaultAlarmOnCreateAsync(MailAccount account, CalendarItem item, List<Reminder>? reminders, CancellationToken cancellationToken)
    {
        // Reminders chosen by the user win; defaults only fill an empty list.
        if (reminders?.Count > 0)
        {
            return reminders;
        }

        try
        {
            var assignedCalendar = await _calendarService.GetAccountCalendarAsync(item.CalendarId).ConfigureAwait(false);
            // A calendar without a remote id has no server state to take defaults from.
            if (assignedCalendar is null || string.IsNullOrWhiteSpace(assignedCalendar.RemoteCalendarId))
            {
                return reminders;
            }

            var state = await _stateStore.GetAsync(account.Id, cancellationToken).ConfigureAwait(false);
            var calendarState = state.FindCalendar(assignedCalendar.RemoteCalendarId);
            var alarms = ResolveDefaultAlarms(state, calendarState).For(item.IsAllDayEvent);
            if (alarms.Count == 0)
            {
                return reminders;
            }

            // Consumed by ApplyPendingDefaultAlarm when the outgoing object is prepared.
            _pendingDefaultAlarms.AddOrUpdate(item, alarms);
            return CreateReminderRows(alarms, item.Id);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Could not apply the CalDAV default alarm to a new event");
            return reminders;
        }
    }

    /// <summary>
    /// Writes a new event's pending default alarms into its outgoing object.
    /// </summary>
    private string ApplyPendingDefaultAlarm(CalendarItem item, bool isCreate, string icsContent)
    {
        // Always consumed, also for an edit, which takes no alarms.
        if (!_pendingDefaultAlarms.TryGetValue(item, out var alarms))
        {
            return icsContent;
        }

        // Removed before the create check so a leftover entry cannot reach a later edit of the
        // same item.
        _pendingDefaultAlarms.Remove(item);

        return isCreate
            ? CalendarIcsBuilder.AddDefaultAlarms(icsContent, alarms)
            : icsContent;
    }

    /// <summary>
    /// Database rows for the given alarms.
    /// </summary>
    private static List<Reminder> CreateReminderRows(IReadOnlyList<CalDavDefaultAlarm> alarms, Guid calendarItemId)
        => alarms.Select(alarm => alarm.Reminder)
            .OfType<CalDavEventReminder>()
            .Select(reminder => new Reminder
            {
                Id = Guid.NewGuid(),
                CalendarItemId = calendarItemId,
                DurationInSeconds = (long)reminder.DurationInSeconds,
                ReminderType = reminder.ReminderType
            })
            .ToList();

    // ICalDavInvitationEngine forwards to the internal members of the same names.
    Task<CalDavUserIdentity> Seldevex.Core.Interfaces.ICalDavInvitationEngine.GetUserIdentityAsync(MailAccount account, CancellationToken cancellationToken)
        => GetUserIdentityAsync(account, cancellationToken);

    Task<(CalDavResourceSnapshot Previous, CalDavResourceSnapshot Written)> Seldevex.Core.Interfaces.ICalDavInvitationEngine.WriteInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, string? uid, System.Func<string, string> createContent, CancellationToken cancellationToken)
        => WriteInvitationCopyAsync(account, calendarId, existingItem, uid, createContent, cancellationToken);

    Task Seldevex.Core.Interfaces.ICalDavInvitationEngine.RevertInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot? previous, CalDavResourceSnapshot written, string? uid, CancellationToken cancellationToken)
        => RevertInvitationCopyAsync(account, calendarId, existingItem, previous, written, uid, cancellationToken);

    Task Seldevex.Core.Interfaces.ICalDavInvitationEngine.ApplyInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot written, CancellationToken cancellationToken)
        => ApplyInvitationCopyAsync(account, calendarId, existingItem, written, cancellationToken);

    Task Seldevex.Core.Interfaces.ICalDavInvitationEngine.PersistInvitationResponseAsync(MailAccount account, CalendarItem item, CalDavUserIdentity identity, AttendeeStatus response)
        => PersistInvitationResponseAsync(account, item, identity, response);

    void Seldevex.Core.Interfaces.ICalDavInvitationEngine.ApplyImportedResponseStatus(CalDavCalendarEvent remoteEvent, CalDavUserIdentity identity)
        => ApplyImportedResponseStatus(remoteEvent, identity);

    /// <summary>
    /// Applies an invitation copy written by <see cref="WriteInvitationCopyAsync"/> locally:
    /// saves the series snapshot of an existing event and applies the written object's
    /// expanded events to the calendar.
    /// </summary>
    internal async Task ApplyInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot written, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(written);

        if (existingItem is not null)
        {
            // The series snapshot is saved before expansion so the stored object matches what was
            // written.
            await SaveSeriesSnapshotAsync(account, existingItem, written.ExactHref, written.ETag, written.IcsContent).ConfigureAwait(false);
        }

        // A new invitation has no item yet, so a placeholder carrying only the calendar id builds
        // the context.
        var context = await CreateWriteContextAsync(account, existingItem ?? new CalendarItem { CalendarId = calendarId }, cancellationToken).ConfigureAwait(false);
        if (context is null)
        {
            return;
        }

        // The calendar lock serializes this apply with other writes and syncs of the same
        // calendar.
        using var _ = await CalDavConnection.LockCalendarAsync(calendarId, cancellationToken).ConfigureAwait(false);

        var snapshots = await LoadShadowsAsync(context).ConfigureAwait(false);
        // A null expansion is treated as no events rather than an error.
        var remoteEvents = _client.ExpandCalendarResource(written.IcsContent, written.ExactHref, written.ETag, context.PeriodStartUtc, context.PeriodEndUtc)
                           ?? Array.Empty<CalDavCalendarEvent>();

        // The empty set and true are passed through unchanged; their meaning lies in
        // ApplyExpandedEventsAsync.
        await ApplyExpandedEventsAsync(context, snapshots, written.ExactHref, written.ETag, written.IcsContent, remoteEvents, new HashSet<string>(StringComparer.OrdinalIgnoreCase), true).ConfigureAwait(false);
    }

    /// <summary>
    /// Saves the account owner's <paramref name="response"/> to the local event and,
    /// for a recurring parent, to its instances.
    /// </summary>
    internal Task PersistInvitationResponseAsync(MailAccount account, CalendarItem item, CalDavUserIdentity identity, AttendeeStatus response)
        => PersistOwnResponseAsync(account, item, identity, MapParticipationToResponse(response), response);

    /// <summary>
    /// Maps a participation status to the local item status.
    /// </summary>
    internal static CalendarItemStatus MapParticipationToResponse(AttendeeStatus participation) => participation switch
    {
        AttendeeStatus.Accepted => CalendarItemStatus.Accepted,
        AttendeeStatus.Declined => CalendarItemStatus.Declined,
        AttendeeStatus.Tentative => CalendarItemStatus.Tentative,
        _ => CalendarItemStatus.NotResponded
    };

    /// <summary>
    /// Prepares the outgoing event object: adds pending default alarms to a new event and
    /// checks it against the calendar's server limits.
    /// </summary>
    private async Task<string> PrepareOutgoingIcsAsync(MailAccount account, CalendarItem item, CalDavCalendar calendar, CalDavResourceSnapshot? snapshot, string icsContent, CancellationToken cancellationToken)
    {
        // Pending default alarms apply only to a new event, which has no snapshot yet.
        icsContent = ApplyPendingDefaultAlarm(item, snapshot is null, icsContent);

        var state = await _stateStore.GetAsync(account.Id, cancellationToken).ConfigureAwait(false);
        var calendarState = state.FindCalendar(calendar.RemoteCalendarId);
        if (calendarState is not null)
        {
            EnsureWithinServerLimits(calendarState, icsContent, snapshot?.IcsContent);
        }

        return icsContent;
    }

    /// <summary>
    /// Refuses to send an object the calendar's published limits rule out: one larger than
    /// max-resource-size, one that gives an instance more attendees than
    /// max-attendees-per-instance and more than the previous object had, or one whose
    /// growth exceeds the available quota. A missing limit makes no claim at all.
    /// </summary>
    internal static void EnsureWithinServerLimits(CalDavCalendarState calendarState, string icsContent, string? previousIcsContent)
    {
        ArgumentNullException.ThrowIfNull(calendarState);

        // Sizes are UTF-8 byte counts, not string lengths, so non-ASCII text weighs more than its
        // character count: "é" is one char but two bytes.
        var size = GetResourceSize(icsContent);
        var previousSize = GetResourceSize(previousIcsContent);

        // A limit of zero or less, or none, is treated as no limit. Equal to the limit still
        // passes: 1000 bytes against max 1000 is sent.
        if (calendarState.MaxResourceSize is > 0 and var maxResourceSize && size > maxResourceSize)
        {
            throw new DavRequestException(403, Translator.DavError_ResourceTooLarge,
                new[] { "{urn:ietf:params:xml:ns:caldav}max-resource-size" });
        }

        if (calendarState.MaxAttendeesPerInstance is > 0 and var maxAttendees)
        {
            var attendees = CountMaximumAttendeesPerInstance(icsContent);
            // Only growth beyond the limit is refused: an object the server already holds with 12
            // attendees against a limit of 10 can still be rewritten with 11 or 12, but not raised
            // to 13.
            if (attendees > maxAttendees && attendees > CountMaximumAttendeesPerInstance(previousIcsContent))
            {
                throw new DavRequestException(403, Translator.DavError_TooManyAttendees,
                    new[] { "{urn:ietf:params:xml:ns:caldav}max-attendees-per-instance" });
            }
        }

        // Only the growth counts against quota, so a shrinking object always passes: previous 900
        // bytes, new 700 gives -200, never above the available figure. Zero available still allows
        // an unchanged size.
        if (calendarState.QuotaAvailableBytes is { } available && size - previousSize > available)
        {
            throw new DavRequestException(507, Translator.DavError_QuotaExceeded, new[] { "{DAV:}quota-not-exceeded" });
        }
    }

    /// <summary>
    /// Records the size change of a written object in the calendar's last-known quota figures.
    /// </summary>
    private async Task RecordQuotaUsageAsync(MailAccount account, CalDavCalendar calendar, CalDavResourceSnapshot? snapshot, string icsContent, CancellationToken cancellationToken)
    {
        // New minus previous size; a new object (no snapshot) counts its full size.
        var delta = GetResourceSize(icsContent) - GetResourceSize(snapshot?.IcsContent);
        // An unchanged size leaves the stored figures and the state store untouched.
        if (delta == 0)
        {
            return;
        }

        // The quota figures are a best-effort estimate; a failed update is logged and does not
        // fail a write that has already reached the server.
        try
        {
            await _stateStore.UpdateAsync(account.Id, state =>
            {
                var calendarState = state.FindCalendar(calendar.RemoteCalendarId);
                if (calendarState is not null)
                {
                    ApplyQuotaDelta(calendarState, delta);
                }
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Could not record CalDAV quota usage for calendar {CalendarId}", calendar.RemoteCalendarId);
        }
    }

    /// <summary>
    /// Folds one local change into a calendar's last-known quota figures, clamping both
    /// figures at zero.
    /// </summary>
    internal static void ApplyQuotaDelta(CalDavCalendarState calendarState, long delta)
    {
        if (calendarState.QuotaAvailableBytes is { } available)
        {
            // Clamped at zero so a local estimate never goes negative: available 100 with a
            // 300-byte growth records 0, and used 50 after a 80-byte shrink records 0.
            calendarState.QuotaAvailableBytes = Math.Max(0, available - delta);
        }

        if (calendarState.QuotaUsedBytes is { } used)
        {
            calendarState.QuotaUsedBytes = Math.Max(0, used + delta);
        }
    }

    /// <summary>
    /// The resource's size in UTF-8 bytes.
    /// </summary>
    internal static long GetResourceSize(string? icsContent)
        => string.IsNullOrEmpty(icsContent) ? 0 : Encoding.UTF8.GetByteCount(icsContent);

    /// <summary>
    /// The number of ATTENDEE properties the object's event with the most attendees holds.
    /// ATTENDEEs of embedded VALARMs belong to the alarm rather than to the event, so they
    /// are not counted. Empty lines and folded continuation lines are skipped.
    /// </summary>
    internal static int CountMaximumAttendeesPerInstance(string? icsContent)
    {
        if (string.IsNullOrEmpty(icsContent))
        {
            return 0;
        }

        var maximum = 0;
        var current = 0;
        var insideEvent = false;
        var insideAlarm = false;

        foreach (var line in icsContent.Split('\n'))
        {
            var property = line.TrimEnd('\r');
            // A line starting with a space or tab continues the previous property, so it must not
            // be read as a new ATTENDEE; skipping it also keeps a folded attendee counted once.
            if (property.Length == 0 || property[0] is '\t' or ' ')
            {
                continue;
            }

            if (property.Equals("BEGIN:VEVENT", StringComparison.OrdinalIgnoreCase))
            {
                insideEvent = true;
                // The count restarts per VEVENT, so a recurring object with overrides yields the
                // largest single instance, not the total across instances.
                current = 0;
            }
            else if (property.Equals("END:VEVENT", StringComparison.OrdinalIgnoreCase))
            {
                insideEvent = false;
                // A VEVENT with no END line is never folded into the maximum.
                maximum = Math.Max(maximum, current);
            }
            else if (property.Equals("BEGIN:VALARM", StringComparison.OrdinalIgnoreCase))
            {
                insideAlarm = true;
            }
            else if (property.Equals("END:VALARM", StringComparison.OrdinalIgnoreCase))
            {
                insideAlarm = false;
            }
            else if (insideEvent && !insideAlarm &&
                     property.StartsWith("ATTENDEE", StringComparison.OrdinalIgnoreCase) &&
                     property.Length > 8 && property[8] is ':' or ';')
            {
                current++;
            }
        }

        return maximum;
    }

    /// <summary>
    /// The identity that is the account itself: its server-advertised CALDAV:calendar-user-address-set, falling back to its own address so identity stays known before the server advertised anything.
    /// </summary>
    internal async Task<CalDavUserIdentity> GetUserIdentityAsync(MailAccount account, CancellationToken cancellationToken)
    {
        // Starts empty so a failed state read still resolves an identity from the account address.
        var addresses = Array.Empty<string>() as IReadOnlyList<string>;
        try
        {
            var state = await _stateStore.GetAsync(account.Id, cancellationToken).ConfigureAwait(false);
            addresses = state.CalendarUserAddresses;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Warning(ex, "Could not read the CalDAV address set of account {AccountId}; using the account address", account.Id);
        }

        return CalDavUserIdentity.Resolve(addresses, account.Address);
    }

    /// <summary>
    /// Rewrites the local copy's ORGANIZER onto the account's server-advertised identity so an event the account created never reads as organized by somebody else.
    /// </summary>
    private async Task<CalDavUserIdentity> ApplyUserIdentityAsync(MailAccount account, CalendarItem item, CancellationToken cancellationToken)
    {
        var identity = await GetUserIdentityAsync(account, cancellationToken).ConfigureAwait(false);

        // An empty organizer is left empty rather than filled with the account.
        if (!string.IsNullOrWhiteSpace(item.OrganizerEmail))
        {
            item.OrganizerEmail = identity.ResolveOrganizerAddress(item.OrganizerEmail)!;
        }

        return identity;
    }

    /// <summary>
    /// Answers an invitation organized by somebody else by setting the account owner's PARTSTAT in the stored object and writing the whole object back. Returns false when the event has no remote id, no stored object, or is not organized by somebody else.
    /// </summary>
    private async Task<bool> TryRespondAsAttendeeAsync(MailAccount account, CalendarItem item, CalendarItemStatus response, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(account);

        if (string.IsNullOrWhiteSpace(item.RemoteEventId))
        {
            return false;
        }

        var identity = await GetUserIdentityAsync(account, cancellationToken).ConfigureAwait(false);

        var current = await _changeProcessor.GetCalendarItemIcsAsync(account.Id, item.CalendarId, item.Id).ConfigureAwait(false);
        // Only an attendee copy of someone else's event is answered this way; false lets the
        // caller take its own path.
        if (string.IsNullOrWhiteSpace(current?.IcsContent) ||
            !CalDavIcsMutator.IsOrganizedByOther(current.IcsContent, item.RemoteEventId, identity))
        {
            // The account's own event, or no attendee copy to rewrite.
            return false;
        }

        var (connection, calendar) = await ResolveWriteContextAsync(account, item.CalendarId, cancellationToken).ConfigureAwait(false);

        // Locked after resolving the connection, so the snapshot read, write and save below see no
        // concurrent change to the calendar.
        using var _ = await CalDavConnection.LockCalendarAsync(item.CalendarId, cancellationToken).ConfigureAwait(false);

        var snapshot = await RequireResourceSnapshotAsync(account, item).ConfigureAwait(false);

        var participation = MapResponseToParticipation(response);
        var icsContent = CalDavIcsMutator.SetOwnParticipation(snapshot.IcsContent, item.RemoteEventId, identity, participation);
        // The snapshot is passed, so no pending default alarms are added and limits compare
        // against the stored object.
        icsContent = await PrepareOutgoingIcsAsync(account, item, calendar, snapshot, icsContent, cancellationToken).ConfigureAwait(false);

        var result = await _client.UpsertCalendarEventAsync(connection, calendar, new CalDavWriteRequest
        {
            RemoteEventId = item.RemoteEventId.GetProviderRemoteEventId(),
            ExactHref = snapshot.ExactHref,
            ETag = snapshot.ETag,
            IcsContent = icsContent
        }, cancellationToken).ConfigureAwait(false);

        // Recorded after the upsert so only a write the server accepted changes the quota figures.
        await RecordQuotaUsageAsync(account, calendar, snapshot, icsContent, cancellationToken).ConfigureAwait(false);

        // Read the written object back so the saved copy mirrors the server.
        var echoedSnapshot = await ReadBackWriteAsync(connection, result, icsContent, cancellationToken).ConfigureAwait(false);

        await SaveSeriesSnapshotAsync(account, item, echoedSnapshot.ExactHref, echoedSnapshot.ETag, echoedSnapshot.IcsContent).ConfigureAwait(false);

        // The local rows follow the answer, for a recurring parent also its instances.
        await PersistOwnResponseAsync(account, item, identity, response, participation).ConfigureAwait(false);

        return true;
    }

    /// <summary>
    /// Applies the account owner's response to the local rows: the event and, for a recurring parent, its other instances. A declined event is hidden, and the owner is added as an attendee where none of the attendees is the account.
    /// </summary>
    private async Task PersistOwnResponseAsync(MailAccount account, CalendarItem item, CalDavUserIdentity identity, CalendarItemStatus response, AttendeeStatus participation)
    {
        var items = new List<CalendarItem> { item };
        if (item.IsRecurringParent)
        {
            var children = await _calendarService.GetRecurringChildrenAsync(item.Id).ConfigureAwait(false);
            // The parent is excluded in case the service returns it among its children, so it is
            // not updated twice.
            items.AddRange((children ?? new List<CalendarItem>()).Where(child => child.Id != item.Id));
        }

        foreach (var target in items)
        {
            target.Status = response;
            if (response == CalendarItemStatus.Declined)
            {
                // Declining hides the event; other answers do not unhide a previously hidden one.
                target.IsHidden = true;
            }

            var attendees = await _calendarService.GetAttendeesAsync(target.Id).ConfigureAwait(false) ?? new List<CalendarEventAttendee>();
            var ownAttendees = attendees.Where(attendee => identity.IsUser(attendee.Email)).ToList();

            // Without an organizer address there is nothing to add, so the status is then set only
            // on existing own rows.
            if (ownAttendees.Count == 0 && !string.IsNullOrWhiteSpace(identity.OrganizerAddress))
            {
                // No attendee row is the account's own, so one is added for it.
                var attendee = new CalendarEventAttendee
                {
                    Id = Guid.NewGuid(),
                    CalendarItemId = target.Id,
                    Email = identity.OrganizerAddress!,
                    Name = string.IsNullOrWhiteSpace(account.SenderName) ? identity.OrganizerAddress : account.SenderName
                };

                attendees.Add(attendee);
                ownAttendees.Add(attendee);
            }

            foreach (var own in ownAttendees)
            {
                own.AttendenceStatus = participation;
            }

            // Each item is saved with its full attendee list, including any added row.
            await _calendarService.UpdateCalendarItemAsync(target, attendees).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Maps a local calendar item status to the participation status written to the server.
    /// </summary>
    internal static AttendeeStatus MapResponseToParticipation(CalendarItemStatus response) => response switch
    {
        CalendarItemStatus.Accepted => AttendeeStatus.Accepted,
        CalendarItemStatus.Declined => AttendeeStatus.Declined,
        CalendarItemStatus.Tentative => AttendeeStatus.Tentative,
        _ => AttendeeStatus.NotResponded,
    };
}
