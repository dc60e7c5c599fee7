/*
 * Implements, in memory, the service interfaces that CalDavAttachmentRows and
 * MailInvitationService take, each backed by public lists and dictionaries that tests fill and
 * inspect directly. InMemoryCalendarService holds calendars, items, attachment rows and reminders.
 * InMemoryCalDavChangeProcessor adds and removes items in that service's Items list and keeps each
 * item's iCalendar text in its own Resources dictionary, so both must be built over the same
 * calendar service instance. IcsCalDavClient only parses iCalendar text, LocalInvitationEngine
 * writes an answer onto an item's status, and RecordingSmtpTransport collects outgoing messages in
 * a list instead of sending them. Members beyond this scope throw NotSupportedException or return
 * without effect.
 */
using Itenso.TimePeriod;
using MimeKit;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Integration.Processors;
using Seldevex.Core.Interfaces;
using Seldevex.Core.Services;
using Seldevex.Services;

namespace Seldevex.Core.Tests;

// Small in-memory versions of the application's services, handed to 009's classes as the application would.

internal sealed class InMemoryCalendarService : ICalendarService
{
    /// <summary>
    /// Attachments and Reminders are keyed by calendar item id; tests write to and read all four
    /// collections directly.
    /// </summary>
    public List<AccountCalendar> Calendars { get; } = [];
    public List<CalendarItem> Items { get; } = [];
    public Dictionary<Guid, List<CalendarAttachment>> Attachments { get; } = [];
    public Dictionary<Guid, List<Reminder>> Reminders { get; } = [];

    /// <summary>
    /// ToList returns a new list, so a caller that adds to or removes from the result does not
    /// change Calendars.
    /// </summary>
    public Task<List<AccountCalendar>> GetAccountCalendarsAsync(Guid accountId) => Task.FromResult(Calendars.Where(c => c.AccountId == accountId).ToList());
    /// <summary>
    /// Returns null when no calendar has the id.
    /// </summary>
    public Task<AccountCalendar> GetAccountCalendarAsync(Guid calendarId) => Task.FromResult(Calendars.FirstOrDefault(c => c.Id == calendarId));
    /// <summary>
    /// Like a read from the app's database, each call returns its own copy.
    /// </summary>
    public Task<CalendarItem> GetCalendarItemAsync(Guid calendarItemId)
        => Task.FromResult(Items.FirstOrDefault(i => i.Id == calendarItemId) is { } item ? (CalendarItem)CloneMethod.Invoke(item, null)! : null);

    /// <summary>
    /// MemberwiseClone is protected on object, so it is reached through reflection; the copy is
    /// shallow, so reference members such as AssignedCalendar still point to the same objects as
    /// the stored item.
    /// </summary>
    private static readonly System.Reflection.MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
    /// <summary>
    /// Unlike the lookup by item id, this returns the stored instance itself, so changes the caller
    /// makes show up in Items.
    /// </summary>
    public Task<CalendarItem> GetCalendarItemAsync(Guid calendarId, string remoteEventId) => Task.FromResult(Items.FirstOrDefault(i => i.CalendarId == calendarId && i.RemoteEventId == remoteEventId));
    /// <summary>
    /// Returns the item the target already carries, without looking in Items.
    /// </summary>
    public Task<CalendarItem> GetCalendarItemTargetAsync(CalendarItemTarget target) => Task.FromResult(target.Item);
    /// <summary>
    /// Both comparisons are strict, so with a period of 10:00 to 11:00 an item from 9:00 to 10:00
    /// is left out, while one from 9:00 to 10:01 is included.
    /// </summary>
    public Task<List<CalendarItem>> GetCalendarEventsAsync(AccountCalendar calendar, TimeRange period)
        => Task.FromResult(Items.Where(i => i.CalendarId == calendar.Id && i.StartDate < period.End && i.EndDate > period.Start).ToList());
    public Task<List<CalendarItem>> GetRecurringChildrenAsync(Guid recurringParentId) => Task.FromResult(Items.Where(i => i.RecurringCalendarItemId == recurringParentId).ToList());
    /// <summary>
    /// Always an empty list; attendees are not kept here.
    /// </summary>
    public Task<List<CalendarEventAttendee>> GetAttendeesAsync(Guid eventTrackingId) => Task.FromResult(new List<CalendarEventAttendee>());
    /// <summary>
    /// A missing key gives an empty list, and the returned list is a copy, but its Reminder objects
    /// are the stored ones.
    /// </summary>
    public Task<List<Reminder>> GetRemindersAsync(Guid calendarItemId) => Task.FromResult(Reminders.GetValueOrDefault(calendarItemId)?.ToList() ?? []);
    /// <summary>
    /// Same as reminders: a new list holding the stored row objects, or an empty list for an
    /// unknown item.
    /// </summary>
    public Task<List<CalendarAttachment>> GetAttachmentsAsync(Guid calendarItemId) => Task.FromResult(Attachments.GetValueOrDefault(calendarItemId)?.ToList() ?? []);
    /// <summary>
    /// The key is set to an empty list instead of being removed, so reading Attachments[itemId]
    /// after a delete still works.
    /// </summary>
    public Task DeleteAttachmentsAsync(Guid calendarItemId) { Attachments[calendarItemId] = []; return Task.CompletedTask; }

    /// <summary>
    /// Only the attachment id is given, so every item's rows are scanned; the row objects are
    /// changed in place, which also affects rows a caller already fetched.
    /// </summary>
    public Task MarkAttachmentDownloadedAsync(Guid attachmentId, string localFilePath)
    {
        foreach (var row in Attachments.Values.SelectMany(rows => rows).Where(row => row.Id == attachmentId))
        {
            row.IsDownloaded = true;
            row.LocalFilePath = localFilePath;
        }

        return Task.CompletedTask;
    }

    public Task SaveRemindersAsync(Guid calendarItemId, List<Reminder> reminders)
    {
        // A copy of the list is stored, so later changes to the caller's list do not reach it.
        Reminders[calendarItemId] = reminders.ToList();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces by id and moves the item to the end of Items; the attendee list is ignored.
    /// </summary>
    public Task UpdateCalendarItemAsync(CalendarItem calendarItem, List<CalendarEventAttendee> attendees)
    {
        Items.RemoveAll(i => i.Id == calendarItem.Id);
        Items.Add(calendarItem);
        return Task.CompletedTask;
    }
    /// <summary>
    /// An upsert by row id: a replaced row is removed and added again, so it moves to the end of
    /// its item's list.
    /// </summary>
    public Task InsertOrReplaceAttachmentsAsync(IEnumerable<CalendarAttachment> attachments)
    {
        foreach (var row in attachments)
        {
            // The assignment both stores a new empty list for an unseen item and yields it.
            var rows = Attachments.TryGetValue(row.CalendarItemId, out var list) ? list : Attachments[row.CalendarItemId] = [];
            rows.RemoveAll(r => r.Id == row.Id);
            rows.Add(row);
        }

        return Task.CompletedTask;
    }
}

/// <summary>
/// Keeps the calendar resources of a local calendar: items go into the calendar service, their iCalendar text here.
/// </summary>
internal sealed class InMemoryCalDavChangeProcessor(InMemoryCalendarService calendar) : ICalDavChangeProcessor
{
    /// <summary>
    /// Keyed by calendar item id; the remote event id and calendar id sit beside the snapshot so
    /// shadows can be listed per calendar.
    /// </summary>
    public Dictionary<Guid, (string RemoteEventId, CalDavResourceSnapshot Snapshot, Guid CalendarId)> Resources { get; } = [];
    /// <summary>
    /// Mappings from a mail copy to a calendar item, looked up by account id and mail copy id.
    /// </summary>
    public List<MailInvitationCalendarMapping> Mappings { get; } = [];

    /// <summary>
    /// Finds the item by calendar and remote event id or adds one with a new id, then copies only
    /// title, start, end and organizer onto the stored instance.
    /// </summary>
    public Task ManageCalendarEventAsync(CalDavCalendarEvent calendarEvent, AccountCalendar accountCalendar, MailAccount account)
    {
        var item = calendar.Items.FirstOrDefault(i => i.CalendarId == accountCalendar.Id && i.RemoteEventId == calendarEvent.RemoteEventId);
        if (item is null)
            calendar.Items.Add(item = new CalendarItem { Id = Guid.NewGuid(), CalendarId = accountCalendar.Id, RemoteEventId = calendarEvent.RemoteEventId });

        item.Title = calendarEvent.Item.Title;
        item.StartDate = calendarEvent.Item.StartDate;
        item.EndDate = calendarEvent.Item.EndDate;
        item.OrganizerEmail = calendarEvent.Item.OrganizerEmail;
        item.AssignedCalendar = accountCalendar;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes both the item and its iCalendar text, so later shadow lists no longer include it.
    /// </summary>
    public Task DeleteCalendarItemAsync(Guid calendarItemId)
    {
        calendar.Items.RemoveAll(i => i.Id == calendarItemId);
        Resources.Remove(calendarItemId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Null when no text has been saved for the item; the account and calendar ids are not checked.
    /// </summary>
    public Task<CalDavResourceSnapshot> GetCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId)
        => Task.FromResult(Resources.TryGetValue(calendarItemId, out var resource) ? resource.Snapshot : null);

    /// <summary>
    /// Saving again for the same item replaces its href, ETag and content.
    /// </summary>
    public Task SaveCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId, string remoteEventId, string exactHref, string eTag, string icsContent)
    {
        Resources[calendarItemId] = (remoteEventId, new CalDavResourceSnapshot { ExactHref = exactHref, ETag = eTag, IcsContent = icsContent }, calendarId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Filters by calendar id only; the account id is not used.
    /// </summary>
    public Task<IReadOnlyList<CalendarIcsShadow>> GetCalendarIcsShadowsAsync(Guid accountId, Guid calendarId)
        => Task.FromResult<IReadOnlyList<CalendarIcsShadow>>(Resources.Where(r => r.Value.CalendarId == calendarId)
            .Select(r => new CalendarIcsShadow { CalendarItemId = r.Key, RemoteEventId = r.Value.RemoteEventId, ExactHref = r.Value.Snapshot.ExactHref }).ToList());

    /// <summary>
    /// LastOrDefault picks the most recently added entry if a test fills Mappings with more than
    /// one for the same pair.
    /// </summary>
    public Task<MailInvitationCalendarMapping> GetMailInvitationCalendarMappingAsync(Guid accountId, string mailCopyId)
        => Task.FromResult(Mappings.LastOrDefault(m => m.AccountId == accountId && m.MailCopyId == mailCopyId));

    /// <summary>
    /// Removing the old entry first keeps at most one mapping per account and mail copy.
    /// </summary>
    public Task UpsertMailInvitationCalendarMappingAsync(MailInvitationCalendarMapping mapping)
    {
        Mappings.RemoveAll(m => m.AccountId == mapping.AccountId && m.MailCopyId == mapping.MailCopyId);
        Mappings.Add(mapping);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Reads the events of a calendar resource with Ical.Net (no recurrence expansion: one event per VEVENT); there is no
/// server behind it, so the protocol members are not available.
/// </summary>
internal sealed class IcsCalDavClient : ICalDavClient
{
    /// <summary>
    /// These protocol members all throw NotSupportedException, since no server is involved.
    /// </summary>
    public Task<CalDavAccountDiscovery> DiscoverAccountAsync(CalDavConnectionSettings settings, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<IReadOnlyList<CalDavCalendar>> ListCalendarsAsync(CalDavConnectionSettings settings, IReadOnlyList<string> calendarHomeHrefs, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<string> CreateCalendarCollectionAsync(CalDavConnectionSettings settings, string calendarHomeHref, string segment, string displayName, IReadOnlyList<string> components, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task UpdateCalendarCollectionAsync(CalDavConnectionSettings settings, string remoteCalendarId, string displayName, string colorHex, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task DeleteCalendarCollectionAsync(CalDavConnectionSettings settings, string remoteCalendarId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<IReadOnlyList<CalDavResource>> ListTaskResourcesAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<CalDavSyncCollectionPage> SyncCollectionAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, string syncToken, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<IReadOnlyList<CalDavResource>> MultiGetEventsAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, IReadOnlyList<string> hrefs, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<CalDavResource> DownloadEventAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, string href, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<CalDavResource> GetEventResourceAsync(CalDavConnectionSettings settings, string href, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<CalDavWriteResult> UpsertCalendarEventAsync(CalDavConnectionSettings settings, CalDavCalendar calendar, CalDavWriteRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task DeleteCalendarEventAsync(CalDavConnectionSettings settings, string href, string eTag, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<CalDavManagedAttachmentResult> AddManagedAttachmentAsync(CalDavConnectionSettings settings, string href, string eTag, string fileName, string contentType, byte[] content, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<CalDavManagedAttachmentResult> RemoveManagedAttachmentAsync(CalDavConnectionSettings settings, string href, string eTag, string managedId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task DownloadAttachmentAsync(CalDavConnectionSettings settings, Uri attachmentUri, bool useCredentials, Stream destination, long maximumBytes, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public IReadOnlyList<CalDavEventAttachment> ReadEventAttachments(string icsContent, string remoteEventId) => throw new NotSupportedException();

    public IReadOnlyList<CalDavCalendarEvent> ExpandCalendarResource(string icsContent, string exactHref, string eTag, DateTimeOffset periodStartUtc, DateTimeOffset periodEndUtc)
        => Ical.Net.Calendar.Load(icsContent)!.Events.Select(e => new CalDavCalendarEvent
        {
            RemoteEventId = e.RecurrenceId is null ? e.Uid : e.Uid + "::" + e.RecurrenceId.AsUtc.ToString("yyyyMMdd'T'HHmmss'Z'"),
            ExactHref = exactHref,
            ETag = eTag,
            Item = new CalendarItem { Title = e.Summary, StartDate = e.DtStart!.Value, EndDate = (e.DtEnd ?? e.DtStart).Value, OrganizerEmail = e.Organizer?.Value?.OriginalString.Replace("mailto:", "") }
        }).ToList();
}

/// <summary>
/// The local side of an answer: the account's own addresses, and the answer written onto the stored item.
/// </summary>
internal sealed class LocalInvitationEngine : ICalDavInvitationEngine
{
    /// <summary>
    /// The identity is built from the account address alone, with null as the first argument.
    /// </summary>
    public Task<CalDavUserIdentity> GetUserIdentityAsync(MailAccount account, CancellationToken cancellationToken) => Task.FromResult(CalDavUserIdentity.Resolve(null, account.Address));
    /// <summary>
    /// Writing an invitation copy to a server is not available here and throws with a message.
    /// </summary>
    public Task<(CalDavResourceSnapshot Previous, CalDavResourceSnapshot Written)> WriteInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, string? uid, Func<string, string> createContent, CancellationToken cancellationToken) => throw new NotSupportedException("No CalDAV server in these tests.");
    public Task RevertInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot? previous, CalDavResourceSnapshot written, string? uid, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task ApplyInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot written, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task DeleteEventAsync(MailAccount account, CalendarItem calendarItem, CancellationToken cancellationToken) => throw new NotSupportedException();
    /// <summary>
    /// Intentionally empty: imported events keep the response status they already have.
    /// </summary>
    public void ApplyImportedResponseStatus(CalDavCalendarEvent remoteEvent, CalDavUserIdentity identity) { }

    /// <summary>
    /// The answer only changes the passed item in memory and is not saved anywhere.
    /// </summary>
    public Task PersistInvitationResponseAsync(MailAccount account, CalendarItem item, CalDavUserIdentity identity, AttendeeStatus response)
    {
        // Accepted and Tentative map to their own statuses; every other value, NotResponded
        // included, becomes Declined.
        item.Status = response switch
        {
            AttendeeStatus.Accepted => CalendarItemStatus.Accepted,
            AttendeeStatus.Tentative => CalendarItemStatus.Tentative,
            _ => CalendarItemStatus.Declined
        };
        return Task.CompletedTask;
    }
}

/// <summary>
/// Keeps every message in send order, together with its account, so tests can read recipients and
/// body parts.
/// </summary>
internal sealed class RecordingSmtpTransport : ISmtpTransport
{
    public List<(MailAccount Account, MimeMessage Message)> Sent { get; } = [];

    public Task SendAsync(MailAccount account, MimeMessage message, CancellationToken cancellationToken = default)
    {
        Sent.Add((account, message));
        return Task.CompletedTask;
    }
}

/// <summary>
/// Accounts and aliases are public lists that tests fill before building the service under test.
/// </summary>
internal sealed class InMemoryAccountService : IAccountService
{
    public List<MailAccount> Accounts { get; } = [];
    public List<MailAccountAlias> Aliases { get; } = [];

    public Task<List<MailAccount>> GetAccountsAsync() => Task.FromResult(Accounts.ToList());
    public Task<MailAccount> GetAccountAsync(Guid accountId) => Task.FromResult(Accounts.FirstOrDefault(a => a.Id == accountId));
    public Task<List<MailAccountAlias>> GetAccountAliasesAsync(Guid accountId) => Task.FromResult(Aliases.Where(a => a.AccountId == accountId).ToList());
    /// <summary>
    /// Null when the account has no alias marked primary.
    /// </summary>
    public Task<MailAccountAlias> GetPrimaryAccountAliasAsync(Guid accountId) => Task.FromResult(Aliases.FirstOrDefault(a => a.AccountId == accountId && a.IsPrimary));
}

/// <summary>
/// Never locked and never refusing actions.
/// </summary>
internal sealed class UnlockedApp : IAppLockService
{
    public bool IsLocked => false;
    public bool AreActionsRefused => false;
}

/// <summary>
/// Settable properties with fixed defaults, such as working hours 9:00 to 17:00 and translation
/// language "en".
/// </summary>
internal sealed class FixedPreferences : IPreferencesService
{
    public Guid? DefaultNewEventCalendarId { get; set; }
    public Guid? LastUsedTaskListId { get; set; }
    public NewItemDestinationBehavior ContactCreationBehavior { get; set; }
    public Guid? LastUsedContactAddressBookId { get; set; }
    public Guid? SpecificContactAddressBookId { get; set; }
    public bool IsWorkingHoursEnabled { get; set; }
    public TimeSpan WorkingHourStart { get; set; } = TimeSpan.FromHours(9);
    public TimeSpan WorkingHourEnd { get; set; } = TimeSpan.FromHours(17);
    public string AiDefaultTranslationLanguageCode { get; set; } = "en";
    public bool AreNewMailNotificationsEnabled { get; set; }
    public bool AreQuietHoursEnabled { get; set; }
    public bool IsVoiceAutoConfirmEnabled { get; set; }
    public bool AreCalendarRemindersEnabled { get; set; }
    public bool AreTaskRemindersEnabled { get; set; }
    public SyncMethod SyncMethod { get; set; }
    /// <summary>
    /// The empty accessors drop every subscription, so no handler is ever called.
    /// </summary>
    public event EventHandler<string> PreferenceChanged { add { } remove { } }
}

internal sealed class InMemoryMailService : IMailService
{
    public List<MailCopy> Mails { get; } = [];

    /// <summary>
    /// Returns the stored instance, or null when no mail has the unique id.
    /// </summary>
    public Task<MailCopy> GetSingleMailItemAsync(Guid uniqueId) => Task.FromResult(Mails.FirstOrDefault(m => m.UniqueId == uniqueId));

    /// <summary>
    /// Replaces by unique id and moves the mail to the end of Mails.
    /// </summary>
    public Task UpdateMailAsync(MailCopy mailCopy)
    {
        Mails.RemoveAll(m => m.UniqueId == mailCopy.UniqueId);
        Mails.Add(mailCopy);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only MailItemFolder entries in the options count; the sender filter ignores case and applies
    /// only when set, drafts are left out only when asked, and the read filter acts only for
    /// Unread.
    /// </summary>
    public Task<MailFetchPage> FetchMailPageAsync(Seldevex.Core.Domain.Models.MailItem.MailListInitializationOptions options, Seldevex.Core.Domain.Models.MailItem.MailFetchCursor cursor, CancellationToken cancellationToken)
    {
        var folderIds = options.Folders.OfType<MailItemFolder>().Select(f => f.Id).ToHashSet();
        var matching = Mails.Where(m => folderIds.Contains(m.FolderId)
                                        && (string.IsNullOrEmpty(options.Sender) || string.Equals(m.FromAddress, options.Sender, StringComparison.OrdinalIgnoreCase))
                                        && (!options.ExcludeDrafts || !m.IsDraft)
                                        && (options.ReadStatus != Seldevex.Core.Domain.Models.MailItem.MailReadStatusFilter.Unread || !m.IsRead))
                            .OrderByDescending(m => m.CreationDate).ToList();
        // The cursor value is a decimal offset into the sorted list; no cursor means the start.
        var skip = cursor is null ? 0 : int.Parse(cursor.Value);
        // An ItemsPerPage of zero or less returns every match in one page.
        var size = options.ItemsPerPage > 0 ? options.ItemsPerPage : matching.Count;
        var page = matching.Skip(skip).Take(size).ToList();
        // With 5 matches and 2 per page, cursor "2" gives items 3 and 4 and cursor "4"; the next
        // call gives one item, 5 is not below 5, and the cursor is null.
        var more = skip + page.Count < matching.Count;
        return Task.FromResult(new MailFetchPage(page, more, more ? new Seldevex.Core.Domain.Models.MailItem.MailFetchCursor((skip + page.Count).ToString()) : null));
    }

    public Task<(MailCopy DraftMailCopy, string DraftBase64MimeMessage)> CreateDraftAsync(Guid accountId, Seldevex.Services.Models.MailItem.DraftCreationOptions draftCreationOptions)
        => throw new NotSupportedException("Drafts are not part of these tests.");

    /// <summary>
    /// Pinning is accepted and ignored.
    /// </summary>
    public Task ChangePinnedStatusAsync(IEnumerable<Guid> uniqueIds, bool isPinned) => Task.CompletedTask;
}
