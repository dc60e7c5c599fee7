using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MimeKit;
using Serilog;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models;
using Seldevex.Core.Domain.Models.AppLock;
using Seldevex.Core.Domain.Models.CardDav;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Interfaces;
using Seldevex.Core.Integration.Processors;
using Seldevex.Services;
using Seldevex.Services.Interfaces;

namespace Seldevex.Core.Services;

/// <summary>
/// Reads, answers and removes calendar invitations carried by received mail.
/// Provider accounts answer through the provider; other accounts send the
/// reply over their own outgoing SMTP settings.
/// </summary>
public sealed class MailInvitationService : IMailInvitationService
{
    /// <summary>
    /// Shared by every instance, so invitation answers and removals are serialized across the whole
    /// process, not per service.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext<MailInvitationService>();

    /// <summary>
    /// One permit: only one respond or remove call may run at a time. GetStateAsync does not take
    /// it, so a state read can overlap an answer in progress.
    /// </summary>
    private static readonly SemaphoreSlim AnswerGate = new(1, 1);

    private readonly IAccountService _accountService;
    private readonly ICalendarService _calendarService;
    private readonly IMailService _mailService;
    private readonly ICalDavChangeProcessor _changeProcessor;
    private readonly ICalDavInvitationEngine _calDavEngine;
    private readonly IMailProviderRegistry _providers;
    private readonly ICalDavClient _calDavClient;
    private readonly ISmtpTransport _smtpTransport;
    private readonly ISeldevexRequestDelegator _requestDelegator;
    private readonly IPreferencesService _preferencesService;
    private readonly IAppLockService _appLockService;

    public MailInvitationService(IAccountService accountService,
                                 ICalendarService calendarService,
                                 IMailService mailService,
                                 ICalDavChangeProcessor changeProcessor,
                                 ICalDavInvitationEngine calDavEngine,
                                 ICalDavClient calDavClient,
                                 ISmtpTransport smtpTransport,
                                 ISeldevexRequestDelegator requestDelegator,
                                 IPreferencesService preferencesService,
                                 IMailProviderRegistry providers,
                                 IAppLockService appLockService)
    {
        _appLockService = appLockService;
        _providers = providers;
        _accountService = accountService;
        _calendarService = calendarService;
        _mailService = mailService;
        _changeProcessor = changeProcessor;
        _calDavEngine = calDavEngine;
        _calDavClient = calDavClient;
        _smtpTransport = smtpTransport;
        _requestDelegator = requestDelegator;
        _preferencesService = preferencesService;
    }

    public MailInvitation Parse(MimeMessage message)
        => MailInvitationReader.Parse(message);

    public async Task<MailInvitationState> GetStateAsync(MailCopy mailCopy, MimeMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(mailCopy);
        ArgumentNullException.ThrowIfNull(message);

        var invitation = Parse(message);
        // Runs before the Reply check, so the item type is corrected even for mail that shows no
        // banner.
        await CorrectItemTypeAsync(mailCopy, message).ConfigureAwait(false);

        // Replies from other attendees carry no state for this user, so null means "show nothing".
        if (invitation is null || invitation.Method == MailInvitationMethod.Reply)
        {
            return null;
        }

        var context = await LoadContextAsync(mailCopy, invitation, cancellationToken).ConfigureAwait(false);
        return await BuildStateAsync(context).ConfigureAwait(false);
    }

    public async Task<MailInvitationState> RespondAsync(MailCopy mailCopy, MimeMessage message, AttendeeStatus response, string comment, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(mailCopy);
        ArgumentNullException.ThrowIfNull(message);

        // Only the three iTIP answers are valid here. Any other status, such as NeedsAction, is
        // rejected before any parsing or locking.
        if (response is not (AttendeeStatus.Accepted or AttendeeStatus.Tentative or AttendeeStatus.Declined))
        {
            throw new ArgumentOutOfRangeException(nameof(response));
        }

        var invitation = Parse(message);

        if (invitation is null || invitation.Method != MailInvitationMethod.Request)
        {
            throw new MailInvitationException(Translator.MailInvitationService_CannotRespond);
        }

        // The lock check happens before waiting on the gate, so a locked app fails at once instead
        // of queueing behind another answer.
        ThrowIfLocked();

        await AnswerGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // The context is loaded inside the gate, so the capability check below sees calendar
            // data that no concurrent answer can change underneath it.
            var context = await LoadContextAsync(mailCopy, invitation, cancellationToken).ConfigureAwait(false);
            var state = await BuildStateAsync(context).ConfigureAwait(false);

            if (!state.CanRespond)
            {
                // Prefer the specific reason from the state. The generic text is only a fallback
                // when no reason was set.
                throw new MailInvitationException(string.IsNullOrEmpty(state.UnavailableReason)
                    ? Translator.MailInvitationService_CannotRespond
                    : state.UnavailableReason);
            }

            switch (context.Mode)
            {
                case CalendarMode.Provider:
                    await RespondThroughProviderAsync(context, response, comment).ConfigureAwait(false);
                    break;
                case CalendarMode.CalDav:
                    await RespondWithCalDavAsync(context, mailCopy, response, comment, cancellationToken).ConfigureAwait(false);
                    break;
                case CalendarMode.Local:
                    await RespondWithLocalCalendarAsync(context, mailCopy, response, comment, cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    throw new MailInvitationException(Translator.MailInvitationService_CalendarUnavailable);
            }

            // The context is reloaded after the write because the stored item, snapshot and
            // mapping may have been created or replaced by the answer.
            var updatedContext = await LoadContextAsync(mailCopy, invitation, cancellationToken).ConfigureAwait(false);
            var updatedState = await BuildStateAsync(updatedContext).ConfigureAwait(false);

            // The provider answers asynchronously; surface the new answer so
            // the banner state matches what the user just did.
            return context.Mode == CalendarMode.Provider
                ? WithResponse(updatedState, response)
                : updatedState;
        }
        finally
        {
            AnswerGate.Release();
        }
    }

    public async Task<MailInvitationState> RemoveCancelledEventAsync(MailCopy mailCopy, MimeMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(mailCopy);
        ArgumentNullException.ThrowIfNull(message);

        var invitation = Parse(message);

        if (invitation is null)
        {
            throw new MailInvitationException(Translator.MailInvitationService_CannotRemove);
        }

        // As in RespondAsync, a locked app is refused before the gate is taken.
        ThrowIfLocked();

        await AnswerGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var context = await LoadContextAsync(mailCopy, invitation, cancellationToken).ConfigureAwait(false);
            var state = await BuildStateAsync(context).ConfigureAwait(false);

            // StoredItem and Account are checked again even though CanRemoveFromCalendar implies a
            // stored item. This lets the compiler-visible null state hold for the code below.
            if (!state.CanRemoveFromCalendar || context.StoredItem is null || context.Account is null)
            {
                throw new MailInvitationException(Translator.MailInvitationService_CannotRemove);
            }

            try
            {
                if (context.Mode == CalendarMode.CalDav)
                {
                    // CalDAV removal goes through the engine, so the server resource is deleted
                    // and not only the local copy.
                    await _calDavEngine.DeleteEventAsync(context.Account, context.StoredItem, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Occurrence children are deleted before their series parent, so none is left
                    // pointing at a parent that no longer exists.
                    if (context.StoredItem.IsRecurringParent)
                    {
                        var children = await _calendarService.GetRecurringChildrenAsync(context.StoredItem.Id).ConfigureAwait(false);

                        // A null result from the service is treated as "no children".
                        foreach (var child in children ?? new List<CalendarItem>())
                        {
                            await _changeProcessor.DeleteCalendarItemAsync(child.Id).ConfigureAwait(false);
                        }
                    }

                    await _changeProcessor.DeleteCalendarItemAsync(context.StoredItem.Id).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException and not MailInvitationException)
            {
                Logger.Warning(ex, "Could not remove the cancelled event {Uid}", invitation.Uid);
                throw new MailInvitationException(string.Format(Translator.MailInvitationService_RemoveFailed, ex.Message), ex);
            }

            var updatedContext = await LoadContextAsync(mailCopy, invitation, cancellationToken).ConfigureAwait(false);
            return await BuildStateAsync(updatedContext).ConfigureAwait(false);
        }
        finally
        {
            AnswerGate.Release();
        }
    }

    private void ThrowIfLocked()
    {
        if (_appLockService.AreActionsRefused)
        {
            throw new MailInvitationException(Translator.AppLock_ActionDenied, new Domain.Models.AppLock.AppLockedException());
        }
    }

    private async Task<InvitationContext> LoadContextAsync(MailCopy mailCopy, MailInvitation invitation, CancellationToken cancellationToken)
    {
        // The account comes from the copy's assigned account, then from its folder. Guid.Empty
        // means neither is known and skips the lookup.
        var accountId = mailCopy.AssignedAccount?.Id ?? mailCopy.AssignedFolder?.MailAccountId ?? Guid.Empty;
        var account = accountId == Guid.Empty
            ? null
            : await _accountService.GetAccountAsync(accountId).ConfigureAwait(false);

        if (account is null)
        {
            // With no account there is no identity, calendar or stored item. Mode Unavailable
            // makes BuildStateAsync report the invitation without offering any action.
            return new InvitationContext(invitation, null, CalDavUserIdentity.Resolve(null, null), CalendarMode.Unavailable, new List<string>(), null, null, null, null, string.Empty);
        }

        var mode = ResolveMode(account);
        var aliases = await _accountService.GetAccountAliasesAsync(account.Id).ConfigureAwait(false) ?? new List<MailAccountAlias>();
        // Alias addresses are trimmed, blanks are dropped, and each is written in mailto: form.
        // ResolveAttendee compares attendee entries against this list.
        var sendingAddresses = aliases.Select(alias => alias.AliasAddress)
                                      .Where(address => !string.IsNullOrWhiteSpace(address))
                                      .Select(address => $"mailto:{address.Trim()}")
                                      .ToList();

        if (mode == CalendarMode.CalDav)
        {
            var userIdentity = await _calDavEngine.GetUserIdentityAsync(account, cancellationToken).ConfigureAwait(false);
            // For CalDAV, the addresses the server reports for the principal also count as the
            // user's own.
            sendingAddresses.AddRange(userIdentity.EmailAddresses.Select(address => $"mailto:{address}"));
        }

        var identity = CalDavUserIdentity.Resolve(sendingAddresses, account.Address);
        // Alias addresses here stay plain, not mailto:. The account address is always appended
        // last.
        var aliasAddresses = aliases.Select(alias => alias.AliasAddress?.Trim())
                                    .OfType<string>()
                                    .Where(address => address.Length > 0)
                                    .Append(account.Address)
                                    .ToList();
        // The first non-blank primary alias wins. Otherwise the account address is used as the
        // reply sender.
        var primaryAddress = aliases.FirstOrDefault(alias => alias.IsPrimary && !string.IsNullOrWhiteSpace(alias.AliasAddress))?.AliasAddress?.Trim()
                             ?? account.Address;

        var calendars = await _calendarService.GetAccountCalendarsAsync(account.Id).ConfigureAwait(false) ?? new List<AccountCalendar>();
        var storedItem = await FindStoredItemAsync(account, mailCopy, invitation, mode, calendars).ConfigureAwait(false);

        StoredInvitationEvent storedEvent = null;

        CalDavResourceSnapshot snapshot = null;

        // Only CalDAV and local calendars keep an ICS copy to read. Provider accounts never get a
        // snapshot or stored event.
        if (storedItem is not null && mode is CalendarMode.CalDav or CalendarMode.Local)
        {
            snapshot = await _changeProcessor.GetCalendarItemIcsAsync(account.Id, storedItem.CalendarId, storedItem.Id).ConfigureAwait(false);
        }

        if (!string.IsNullOrWhiteSpace(snapshot?.IcsContent))
        {
            // The stored event is looked up by UID and RECURRENCE-ID, so for an occurrence it
            // reflects that occurrence and not the whole series.
            storedEvent = MailInvitationReader.FindStoredEvent(snapshot.IcsContent, invitation.Uid, invitation.RecurrenceId, identity);
        }

        // An already stored item keeps its own calendar. Only a new invitation picks a target
        // through SelectTargetCalendar, which can return null.
        var targetCalendar = storedItem is not null
            ? calendars.FirstOrDefault(calendar => calendar.Id == storedItem.CalendarId)
            : SelectTargetCalendar(calendars, mode);

        return new InvitationContext(invitation, account, identity, mode, aliasAddresses, storedItem, snapshot, storedEvent, targetCalendar, primaryAddress);
    }

    private async Task<MailInvitationState> BuildStateAsync(InvitationContext context)
    {
        var invitation = context.Invitation;
        var identity = context.Identity;
        var storedItem = context.StoredItem;
        var storedEvent = context.StoredEvent;

        // An empty organizer is never treated as the user, so isOrganizer stays false.
        var isOrganizer = invitation.OrganizerEmail.Length > 0 && identity.IsUser(invitation.OrganizerEmail);
        // "Foreign" means the stored copy names a different organizer than this mail, so this mail
        // may not update or cancel it.
        var isForeign = storedEvent is not null && !MailInvitationReader.IsSameAddress(storedEvent.OrganizerEmail, invitation.OrganizerEmail);
        // For CANCEL and other non-request methods, a missing occurrence sequence falls back to
        // the series sequence. A REQUEST only compares against the occurrence's own sequence.
        var storedSequence = invitation.Method != MailInvitationMethod.Request
            ? (storedEvent?.Sequence ?? storedEvent?.SeriesSequence)
            : storedEvent?.Sequence;
        // Lifted comparison: a null stored sequence is never "greater", so an event with no stored
        // copy is never outdated. For example, stored 3 against mail 2 is outdated, while stored
        // null against mail 2 is not.
        var isOutdated = !isForeign && storedSequence > invitation.Sequence;
        // This is an update when a stored copy exists and its sequence is lower or unknown. For
        // example, stored 1 against mail 2 is an update; stored 2 against mail 2 is not.
        var isUpdate = !isForeign && invitation.Method == MailInvitationMethod.Request && storedEvent is not null &&
                       (storedSequence is null || storedSequence < invitation.Sequence);
        var isCancelled = invitation.Method == MailInvitationMethod.Cancel || MailInvitationReader.IsEventCancelled(invitation.RawIcs);

        // For an update or a foreign copy, the stored answer belongs to an older or different
        // event. The answer is taken from the mail's own attendee list instead.
        var currentResponse = isUpdate || isForeign
            ? invitation.Attendees.FirstOrDefault(attendee => context.Identity.IsUser(attendee.Email))?.Status
            : await ResolveCurrentResponseAsync(context, isOrganizer).ConfigureAwait(false);

        var canRespond = false;
        var unavailableReason = string.Empty;

        // A foreign REQUEST or CANCEL shows why it is ignored and never enables any action.
        if (isForeign && invitation.Method is MailInvitationMethod.Request or MailInvitationMethod.Cancel)
        {
            unavailableReason = Translator.MailInvitationService_NotFromOrganizer;
        }
        else if (invitation.Method == MailInvitationMethod.Request && !isCancelled && !isOrganizer && !isOutdated)
        {
            (canRespond, unavailableReason) = ResolveRespondCapability(context);
        }

        // Removal requires a cancel for the same, non-outdated event in a writable CalDAV or local
        // calendar. A cancel for one occurrence must also match that occurrence's stored item.
        var canRemove = invitation.Method == MailInvitationMethod.Cancel
                        && storedItem is not null
                        && storedEvent is not null
                        && !isForeign
                        && !isOutdated
                        && context.Mode is CalendarMode.CalDav or CalendarMode.Local
                        && context.TargetCalendar is { IsReadOnly: false }
                        && TargetsCancelledEvent(storedItem, invitation);

        return new MailInvitationState
        {
            Invitation = invitation,
            CurrentResponse = currentResponse,
            CalendarItemId = storedItem?.Id,
            IsOrganizer = isOrganizer,
            IsOutdated = isOutdated,
            IsUpdate = isUpdate,
            IsCancelled = isCancelled,
            CanRespond = canRespond,
            CanRemoveFromCalendar = canRemove,
            UnavailableReason = unavailableReason
        };
    }

    private static (bool CanRespond, string Reason) ResolveRespondCapability(InvitationContext context)
    {
        // Without an organizer address there is nobody to send the reply to.
        if (context.Invitation.OrganizerEmail.Length == 0)
        {
            return (false, Translator.MailInvitationService_NoOrganizer);
        }

        switch (context.Mode)
        {
            case CalendarMode.Provider:
                // Provider answers act on an existing calendar item. Until the provider has
                // synchronized the event, the user is sent to the calendar instead.
                return context.StoredItem is null
                    ? (false, Translator.MailInvitationService_AnswerFromCalendar)
                    : (true, string.Empty);
            case CalendarMode.CalDav:
            case CalendarMode.Local:
                // CalDAV and local answers are mailed over SMTP, so an outgoing server is
                // required.
                if (string.IsNullOrWhiteSpace(context.Account?.ServerInformation?.OutgoingServer))
                {
                    return (false, Translator.MailInvitationService_NoOutgoingServer);
                }

                return context.TargetCalendar is null or { IsReadOnly: true }
                    ? (false, Translator.MailInvitationService_NoWritableCalendar)
                    : (true, string.Empty);
            default:
                return (false, Translator.MailInvitationService_CalendarUnavailable);
        }
    }

    private async Task<AttendeeStatus?> ResolveCurrentResponseAsync(InvitationContext context, bool isOrganizer)
    {
        // Prefer the stored attendee record, then the stored item status, and finally the mail's
        // own attendee list.
        if (context.StoredItem is not null)
        {
            var attendees = await _calendarService.GetAttendeesAsync(context.StoredItem.Id).ConfigureAwait(false) ?? new List<CalendarEventAttendee>();
            var own = attendees.FirstOrDefault(attendee => context.Identity.IsUser(attendee.Email));

            if (own is not null)
            {
                return own.AttendenceStatus;
            }

            // The organizer's item status says nothing about an attendee answer, so it is skipped
            // for organizers.
            if (!isOrganizer)
            {
                switch (context.StoredItem.Status)
                {
                    case CalendarItemStatus.Accepted:
                        return AttendeeStatus.Accepted;
                    case CalendarItemStatus.Tentative:
                        return AttendeeStatus.Tentative;
                    // A cancelled item counts as "declined" only while viewing a REQUEST. For a
                    // CANCEL it means the event itself was cancelled.
                    case CalendarItemStatus.Cancelled when context.Invitation.Method == MailInvitationMethod.Request:
                        return AttendeeStatus.Declined;
                }
            }
        }

        return context.Invitation.Attendees.FirstOrDefault(attendee => context.Identity.IsUser(attendee.Email))?.Status;
    }

    private async Task<CalendarItem> FindStoredItemAsync(MailAccount account, MailCopy mailCopy, MailInvitation invitation, CalendarMode mode, IReadOnlyList<AccountCalendar> calendars)
    {
        var mapping = await _changeProcessor.GetMailInvitationCalendarMappingAsync(account.Id, mailCopy.Id).ConfigureAwait(false);

        // The mapping is only trusted while its UID matches the mail's UID, compared
        // case-sensitively. A mapping left over for another event is ignored.
        if (mapping is not null && string.Equals(mapping.InvitationUid, invitation.Uid, StringComparison.Ordinal))
        {
            var item = await _calendarService.GetCalendarItemAsync(mapping.CalendarItemId).ConfigureAwait(false);

            if (item is not null)
            {
                return item;
            }
        }

        // Provider accounts only find an item through the mapping. The remote-id scan below
        // applies to CalDAV and local calendars only.
        if (mode is not (CalendarMode.CalDav or CalendarMode.Local))
        {
            return null;
        }

        // Every id is tried across every calendar. The occurrence id comes first, so an
        // occurrence's own item wins over its series.
        foreach (var remoteEventId in GetRemoteEventIds(invitation))
        {
            foreach (var calendar in calendars)
            {
                var item = await _calendarService.GetCalendarItemAsync(calendar.Id, remoteEventId).ConfigureAwait(false);

                if (item is not null)
                {
                    return item;
                }
            }
        }

        return null;
    }

    private static IEnumerable<string> GetRemoteEventIds(MailInvitation invitation)
    {
        if (!string.IsNullOrEmpty(invitation.RecurrenceId))
        {
            // Occurrence ids have the form "<uid>::<recurrence-id>", the same form
            // GetOccurrenceRemoteEventId builds.
            yield return GetOccurrenceRemoteEventId(invitation);
        }

        yield return invitation.Uid;
    }

    private static string GetOccurrenceRemoteEventId(MailInvitation invitation)
    {
        return string.IsNullOrEmpty(invitation.RecurrenceId)
            ? invitation.Uid
            : invitation.Uid + "::" + invitation.RecurrenceId;
    }

    /// <summary>
    /// A cancellation that names a RECURRENCE-ID only targets the stored item
    /// of that very occurrence.
    /// </summary>
    private static bool TargetsCancelledEvent(CalendarItem storedItem, MailInvitation invitation)
    {
        // An invitation without RECURRENCE-ID targets whatever item was found. An occurrence
        // cancel must match the stored item's remote id exactly.
        return string.IsNullOrEmpty(invitation.RecurrenceId) ||
               string.Equals(storedItem.RemoteEventId, GetOccurrenceRemoteEventId(invitation), StringComparison.Ordinal);
    }

    private CalendarMode ResolveMode(MailAccount account)
    {
        var traits = _providers.GetTraits(account.ProviderType);

        // A provider that answers invitations itself takes precedence over any calendar
        // integration setting.
        if (traits.AnswersInvitationsThroughProvider)
        {
            return CalendarMode.Provider;
        }

        var source = account.GetEffectiveCalendarIntegrationSource();

        if (source == AccountIntegrationSource.Local)
        {
            return CalendarMode.Local;
        }

        // CalDAV needs all four: provider source, DAV support, granted calendar access and CalDAV
        // mode on the server settings.
        if (source == AccountIntegrationSource.ProtocolBased &&
            traits.SupportsDavIntegration &&
            account.IsCalendarAccessGranted &&
            account.ServerInformation?.CalendarSupportMode == ImapCalendarSupportMode.CalDav)
        {
            return CalendarMode.CalDav;
        }

        return CalendarMode.Unavailable;
    }

    private AccountCalendar SelectTargetCalendar(IReadOnlyList<AccountCalendar> calendars, CalendarMode mode)
    {
        // Read-only calendars are never targets. In CalDAV mode, a calendar without a remote id
        // cannot be written to the server, so it is also excluded.
        var candidates = calendars.Where(calendar => !calendar.IsReadOnly)
                                  .Where(calendar => mode != CalendarMode.CalDav || !string.IsNullOrWhiteSpace(calendar.RemoteCalendarId))
                                  .ToList();

        var defaultCalendarId = _preferencesService.DefaultNewEventCalendarId;

        // Preference order: the user's default calendar for new events, then the primary, then the
        // first synchronized one, then any candidate. The result is null when there are no
        // candidates.
        return candidates.FirstOrDefault(calendar => defaultCalendarId is { } id && calendar.Id == id)
               ?? candidates.FirstOrDefault(calendar => calendar.IsPrimary)
               ?? candidates.FirstOrDefault(calendar => calendar.IsSynchronizationEnabled)
               ?? candidates.FirstOrDefault();
    }

    /// <summary>
    /// Taking over an invitation mail from the provider flips its item type, so
    /// every folder listing would silently drop it from then on. Once the text
    /// parser recognises the body, the corrected type is written back.
    /// </summary>
    private async Task CorrectItemTypeAsync(MailCopy mailCopy, MimeMessage message)
    {
        var expected = MailInvitationReader.GetItemType(message);
        // Only Office 365 and Outlook items may be switched to CalendarInvitation. Other types are
        // written back for every provider.
        var overridableProvider = mailCopy.AssignedAccount?.ProviderType is MailProviderType.Office365 or MailProviderType.Outlook;

        if (expected == MailItemType.CalendarInvitation)
        {
            // Nothing to do when the type is already right or when the provider's type must not be
            // overridden.
            if (!overridableProvider || mailCopy.ItemType == MailItemType.CalendarInvitation)
            {
                return;
            }
        }

        try
        {
            // An empty UniqueId means the copy was never stored, so only the in-memory copy
            // changes.
            var persisted = mailCopy.UniqueId == Guid.Empty
                ? null
                : await _mailService.GetSingleMailItemAsync(mailCopy.UniqueId).ConfigureAwait(false);

            // The in-memory copy is updated even when the stored copy cannot be read or written.
            mailCopy.ItemType = expected;

            if (persisted is null || persisted.ItemType == expected)
            {
                return;
            }

            persisted.ItemType = expected;
            await _mailService.UpdateMailAsync(persisted).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Could not correct the item type of mail {MailCopyId}", mailCopy.Id);
        }
    }

    private static MailInvitationState WithResponse(MailInvitationState state, AttendeeStatus response)
    {
        // IsUpdate is cleared because an answer given now applies to the current sequence.
        return new MailInvitationState
        {
            Invitation = state.Invitation,
            CurrentResponse = response,
            CalendarItemId = state.CalendarItemId,
            IsOrganizer = state.IsOrganizer,
            IsOutdated = state.IsOutdated,
            IsUpdate = false,
            IsCancelled = state.IsCancelled,
            CanRespond = state.CanRespond,
            CanRemoveFromCalendar = state.CanRemoveFromCalendar,
            UnavailableReason = state.UnavailableReason
        };
    }

    private async Task RespondThroughProviderAsync(InvitationContext context, AttendeeStatus response, string comment)
    {
        var calendarItem = context.StoredItem ?? throw new MailInvitationException(Translator.MailInvitationService_AnswerFromCalendar);

        var operation = response switch
        {
            AttendeeStatus.Accepted => CalendarSynchronizerOperation.AcceptEvent,
            AttendeeStatus.Tentative => CalendarSynchronizerOperation.TentativelyAcceptEvent,
            _ => CalendarSynchronizerOperation.DeclineEvent
        };

        // A blank comment is sent as no comment at all. Otherwise it is trimmed.
        var request = string.IsNullOrWhiteSpace(comment)
            ? new CalendarOperationPreparationRequest(operation, calendarItem)
            : new CalendarOperationPreparationRequest(operation, calendarItem, responseComment: comment.Trim());

        var result = await _requestDelegator.ExecuteAsync(request).ConfigureAwait(false);

        if (result.Error is not null)
        {
            // App-lock and read-only errors are mapped to their translated texts. Any other
            // error's own message is shown.
            throw new MailInvitationException(result.Error switch
            {
                AppLockedException => Translator.AppLock_ActionDenied,
                ReadOnlyCalendarException => Translator.CalendarReadOnly_Message,
                _ => result.Error.Message
            }, result.Error);
        }
    }

    private async Task RespondWithCalDavAsync(InvitationContext context, MailCopy mailCopy, AttendeeStatus response, string comment, CancellationToken cancellationToken)
    {
        var account = context.Account ?? throw new MailInvitationException(Translator.MailInvitationService_CalendarUnavailable);
        var calendar = context.TargetCalendar ?? throw new MailInvitationException(Translator.MailInvitationService_CalendarUnavailable);
        var invitation = context.Invitation;
        // The address is resolved before both the reply and the stored copy, so the two always
        // name the same attendee.
        var (address, name) = ResolveAttendee(context, account);

        var reply = CreateReplyMessage(context, account, address, name, response, comment);

        CalDavResourceSnapshot previous;
        CalDavResourceSnapshot written;

        try
        {
            (previous, written) = await _calDavEngine.WriteInvitationCopyAsync(account, calendar.Id, context.StoredItem, invitation.Uid, storedIcs => CreateStoredCopy(context, storedIcs, address, name, response), cancellationToken).ConfigureAwait(false);
        }
        catch (DavRequestException ex) when (context.StoredItem is null && IsExistingResourceConflict(ex))
        {
            Logger.Information(ex, "Invitation {Uid} already exists in CalDAV calendar {CalendarId}", invitation.Uid, calendar.Id);
            throw new MailInvitationException(Translator.MailInvitationService_AlreadyInCalendar, ex);
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not MailInvitationException)
        {
            Logger.Warning(ex, "Could not write invitation {Uid} to CalDAV calendar {CalendarId}", invitation.Uid, calendar.Id);
            throw new MailInvitationException(string.Format(Translator.MailInvitationService_CalendarWriteFailed, ex.Message), ex);
        }

        try
        {
            await _smtpTransport.SendAsync(account, reply, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "The reply to invitation {Uid} could not be sent after the calendar write; undoing the write", invitation.Uid);

            try
            {
                // CancellationToken.None lets the undo run even when the caller's token was what
                // aborted the send.
                await _calDavEngine.RevertInvitationCopyAsync(account, calendar.Id, context.StoredItem, previous, written, invitation.Uid, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception revertEx)
            {
                Logger.Warning(revertEx, "Could not undo the calendar write of invitation {Uid}", invitation.Uid);
                // If the undo also fails, the user is told the reply failed after the calendar had
                // already changed.
                throw new MailInvitationException(string.Format(Translator.MailInvitationService_ReplyFailedAfterCalendar, ex.Message), ex);
            }

            if (ex is OperationCanceledException)
            {
                throw;
            }

            throw new MailInvitationException(string.Format(Translator.MailInvitationService_ReplyFailed, ex.Message), ex);
        }

        // The reply has already been sent at this point. Local bookkeeping failures are only
        // logged so the answer is not reported as failed.
        try
        {
            await _calDavEngine.ApplyInvitationCopyAsync(account, calendar.Id, context.StoredItem, written, cancellationToken).ConfigureAwait(false);
            await PersistAnswerAsync(context, account, calendar.Id, mailCopy, response).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Warning(ex, "Could not store the answered invitation {Uid} locally", invitation.Uid);
        }
    }

    private static bool IsExistingResourceConflict(DavRequestException exception)
    {
        // 412 and the two CalDAV precondition names all indicate that a resource with this UID
        // already exists.
        return exception.StatusCode == 412 ||
               exception.HasError("no-uid-conflict") ||
               exception.HasError("unique-scheduling-object-resource");
    }

    private async Task RespondWithLocalCalendarAsync(InvitationContext context, MailCopy mailCopy, AttendeeStatus response, string comment, CancellationToken cancellationToken)
    {
        var account = context.Account ?? throw new MailInvitationException(Translator.MailInvitationService_CalendarUnavailable);
        var calendar = context.TargetCalendar ?? throw new MailInvitationException(Translator.MailInvitationService_CalendarUnavailable);
        var invitation = context.Invitation;
        var (address, name) = ResolveAttendee(context, account);

        // The stored copy is built before sending, so a foreign-organizer conflict throws before
        // any mail goes out.
        var icsContent = CreateStoredCopy(context, context.Snapshot?.IcsContent, address, name, response);

        // Pressing the already-recorded answer again must not send a duplicate
        // reply to the organizer.
        var alreadyAnswered = context.StoredEvent is not null
                              && context.StoredEvent.Sequence == invitation.Sequence
                              && context.StoredEvent.OwnStatus == response;

        // The local copy is still rewritten when the answer is repeated. Only the reply mail is
        // skipped.
        if (!alreadyAnswered)
        {
            var reply = CreateReplyMessage(context, account, address, name, response, comment);

            try
            {
                // Unlike CalDAV, the reply is sent before storing. A failure here leaves the local
                // calendar untouched.
                await _smtpTransport.SendAsync(account, reply, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Logger.Warning(ex, "The reply to invitation {Uid} could not be sent", invitation.Uid);
                throw new MailInvitationException(string.Format(Translator.MailInvitationService_ReplyFailed, ex.Message), ex);
            }
        }

        try
        {
            await StoreLocalCopyAsync(context, account, calendar, icsContent).ConfigureAwait(false);
            await PersistAnswerAsync(context, account, calendar.Id, mailCopy, response).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Warning(ex, "Could not add the answered invitation {Uid} to the local calendar", invitation.Uid);
            throw new MailInvitationException(string.Format(Translator.MailInvitationService_LocalCalendarFailed, ex.Message), ex);
        }
    }

    private async Task StoreLocalCopyAsync(InvitationContext context, MailAccount account, AccountCalendar calendar, string icsContent)
    {
        var invitation = context.Invitation;
        // Reusing the existing href overwrites the same resource instead of creating a second copy
        // of the event.
        var existingHref = context.Snapshot?.ExactHref;

        // Plain IMAP accounts are organized by folders and labels, never by
        // CalDAV hrefs. Synthetic, folder-agnostic paths also keep ordinary
        // moves of the source mail from changing the event identity.
        var href = string.IsNullOrWhiteSpace(existingHref)
            ? $"local://calendar/{calendar.Id:N}/{Guid.NewGuid():N}"
            : existingHref;

        // The current UTC time in round-trip format serves as a unique version tag for the local
        // resource.
        var eTag = DateTimeOffset.UtcNow.ToString("O");

        // Recurring events are expanded from one year back to two years ahead.
        var now = DateTimeOffset.UtcNow;
        var from = now.AddYears(-1);
        var to = now.AddYears(2);

        // A single event outside that window still gets expanded, because the window is widened by
        // a day on each side. For example, an event five years out moves "to" to one day after its
        // end.
        if (!invitation.IsRecurring && invitation.Start is { } start)
        {
            var invitationEnd = invitation.End ?? start;
            from = start.AddDays(-1) < from ? start.AddDays(-1) : from;
            to = invitationEnd.AddDays(1) > to ? invitationEnd.AddDays(1) : to;
        }

        var expandedEvents = _calDavClient.ExpandCalendarResource(icsContent, href, eTag, from, to)
                             ?? Array.Empty<CalDavCalendarEvent>();
        var expandedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var calendarEvent in expandedEvents)
        {
            // Expanded events without a remote id cannot be matched to an item and are skipped.
            if (string.IsNullOrWhiteSpace(calendarEvent.RemoteEventId))
            {
                continue;
            }

            expandedIds.Add(calendarEvent.RemoteEventId);
            // The user's answer in the ICS is applied to each occurrence before it is stored.
            _calDavEngine.ApplyImportedResponseStatus(calendarEvent, context.Identity);
            await _changeProcessor.ManageCalendarEventAsync(calendarEvent, calendar, account).ConfigureAwait(false);

            var item = await _calendarService.GetCalendarItemAsync(calendar.Id, calendarEvent.RemoteEventId).ConfigureAwait(false);

            if (item is not null)
            {
                // Every occurrence item shares the same href, eTag and full ICS content.
                await _changeProcessor.SaveCalendarItemIcsAsync(account.Id, calendar.Id, item.Id, calendarEvent.RemoteEventId, href, eTag, icsContent).ConfigureAwait(false);
            }
        }

        // A new resource has no older occurrences to clean up.
        if (string.IsNullOrWhiteSpace(existingHref))
        {
            return;
        }

        var existingShadows = await _changeProcessor.GetCalendarIcsShadowsAsync(account.Id, calendar.Id).ConfigureAwait(false)
                               ?? Array.Empty<CalendarIcsShadow>();

        // Occurrences that were stored under this href earlier but are no longer in the rewritten
        // ICS, such as dropped exceptions, are deleted.
        foreach (var shadow in existingShadows)
        {
            if (string.Equals(shadow.ExactHref, existingHref, StringComparison.Ordinal) &&
                !string.IsNullOrWhiteSpace(shadow.RemoteEventId) &&
                !expandedIds.Contains(shadow.RemoteEventId))
            {
                await _changeProcessor.DeleteCalendarItemAsync(shadow.CalendarItemId).ConfigureAwait(false);
            }
        }
    }

    private async Task PersistAnswerAsync(InvitationContext context, MailAccount account, Guid calendarId, MailCopy mailCopy, AttendeeStatus response)
    {
        CalendarItem item = null;

        // The occurrence item is preferred over the series item, in the same order as the lookup
        // in FindStoredItemAsync.
        foreach (var remoteEventId in GetRemoteEventIds(context.Invitation))
        {
            item = await _calendarService.GetCalendarItemAsync(calendarId, remoteEventId).ConfigureAwait(false);

            if (item is not null)
            {
                break;
            }
        }

        // If no item exists in this calendar, no answer or mapping is recorded.
        if (item is null)
        {
            return;
        }

        await _calDavEngine.PersistInvitationResponseAsync(account, item, context.Identity, response).ConfigureAwait(false);

        // The mapping ties this mail to the answered item, so the next FindStoredItemAsync finds
        // it directly.
        await _changeProcessor.UpsertMailInvitationCalendarMappingAsync(new MailInvitationCalendarMapping()
        {
            Id = Guid.NewGuid(),
            AccountId = account.Id,
            MailCopyId = mailCopy.Id,
            InvitationUid = context.Invitation.Uid,
            CalendarId = calendarId,
            CalendarItemId = item.Id,
            CalendarRemoteEventId = item.RemoteEventId,
            UpdatedAtUtc = DateTime.UtcNow
        }).ConfigureAwait(false);
    }

    private static string CreateStoredCopy(InvitationContext context, string storedIcs, string address, string name, AttendeeStatus response)
    {
        var invitation = context.Invitation;

        if (!string.IsNullOrWhiteSpace(storedIcs))
        {
            var storedEvent = MailInvitationReader.FindStoredEvent(storedIcs, invitation.Uid, invitation.RecurrenceId, context.Identity);

            // Refuses to merge into a stored copy owned by a different organizer, even if the
            // earlier state check allowed the answer.
            if (storedEvent is not null && !MailInvitationReader.IsSameAddress(storedEvent.OrganizerEmail, invitation.OrganizerEmail))
            {
                throw new MailInvitationException(Translator.MailInvitationService_NotFromOrganizer);
            }
        }

        return MailInvitationIcs.CreateAnsweredCopy(storedIcs, invitation.RawIcs, invitation.Uid, invitation.RecurrenceId, context.Identity, address, name, response);
    }

    private static (string Address, string Name) ResolveAttendee(InvitationContext context, MailAccount account)
    {
        var name = string.IsNullOrWhiteSpace(account.SenderName) ? account.Address : account.SenderName;

        // Uses the attendee entry that matches one of the user's sending addresses, compared
        // case-insensitively. If none matches, the primary address is used.
        var address = context.Invitation.Attendees.Select(attendee => attendee.Email)
                             .FirstOrDefault(email => context.SendingAddresses.Contains(email, StringComparer.OrdinalIgnoreCase));

        return (string.IsNullOrWhiteSpace(address) ? context.PrimaryAddress : address, name);
    }

    /// <summary>
    /// Builds the iTIP REPLY message.
    /// </summary>
    private static MimeMessage CreateReplyMessage(InvitationContext context, MailAccount account, string address, string name, AttendeeStatus response, string comment)
    {
        var invitation = context.Invitation;
        var icsContent = MailInvitationIcs.CreateReply(invitation.RawIcs, invitation.Uid, context.Identity, address, name, response, comment);

        var (subjectFormat, bodyFormat) = response switch
        {
            AttendeeStatus.Accepted => (Translator.MailInvitationService_ReplySubjectAccepted, Translator.MailInvitationService_ReplyBodyAccepted),
            AttendeeStatus.Tentative => (Translator.MailInvitationService_ReplySubjectTentative, Translator.MailInvitationService_ReplyBodyTentative),
            _ => (Translator.MailInvitationService_ReplySubjectDeclined, Translator.MailInvitationService_ReplyBodyDeclined)
        };

        var body = string.Format(bodyFormat, name);

        if (!string.IsNullOrWhiteSpace(comment))
        {
            body = $"{body}{Environment.NewLine}{Environment.NewLine}{comment.Trim()}";
        }

        var calendarPart = new TextPart("calendar")
        {
            ContentTransferEncoding = ContentEncoding.Base64
        };

        calendarPart.SetText(System.Text.Encoding.UTF8, icsContent);
        // method=REPLY on the content type marks the part as an iTIP reply, matching the METHOD
        // inside the ICS.
        calendarPart.ContentType.Parameters.Add("method", "REPLY");

        var plainPart = new TextPart("plain");
        plainPart.SetText(System.Text.Encoding.UTF8, body);

        var message = new MimeMessage
        {
            Subject = string.Format(subjectFormat, invitation.Summary),
            Body = new MultipartAlternative
            {
                plainPart,
                calendarPart
            }
        };

        message.From.Add(new MailboxAddress(name, address));
        // The reply goes only to the organizer, not to the other attendees.
        message.To.Add(new MailboxAddress(invitation.OrganizerName, invitation.OrganizerEmail));

        return message;
    }

    private enum CalendarMode
    {
        Unavailable = 0,
        Provider = 1,
        CalDav = 2,
        Local = 3
    }

    private sealed record InvitationContext(
        MailInvitation Invitation,
        MailAccount Account,
        CalDavUserIdentity Identity,
        CalendarMode Mode,
        IReadOnlyList<string> SendingAddresses,
        CalendarItem StoredItem,
        CalDavResourceSnapshot Snapshot,
        StoredInvitationEvent StoredEvent,
        AccountCalendar TargetCalendar,
        string PrimaryAddress);
}
